/*
 * Runs one power-transfer test against the BSUT and then grades the captured traffic.
 * ExecuteTestcase makes the tester loop a single packet built around 0x77 with a random payload,
 * and starts the V1.3 test case. It then waits for the Control Error and ADT/7o status messages
 * and stores the captured messages in the validation helper list. ValidateTest must run
 * afterwards: it reads only the first stored capture and grades three numbered sub-results for the
 * Control Error packet, ADT/7o timing and count, and termination.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace QiDataModel.QITestCasesV_1_3
{

    /// <summary>
    /// State passes from ExecuteTestcase to ValidateTest only through these fields, so both must
    /// run on the same instance. testCase must be set before either call, because both dereference
    /// it.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_028: iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry for each ExecuteTestcase run on a selected test; ValidateTest grades only
        /// index 0 and ignores any later entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_028()
        {
            // The tester configuration is fetched from GetTesterCommCfgObject rather than
            // constructed here, and every tester call in this class goes through the returned
            // object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Ok = false;

            // Start_Service and Stop_Service bracket the whole run, even when the test is not
            // selected and nothing is sent.
            ObjComm.Start_Service(testCase.TestId);

            // When the test is unselected no capture is stored, so a later automatic-mode
            // ValidateTest finds an empty list and writes WARNING.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> qilist = new List<QiPacket>();
                QiPacket qi = new QiPacket(5, 0x00, 0x77, 0, false, false);
                qi.payload = new List<byte>();
                qi.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x77));
                qi.PreambleCount = 0;
                // The single queued packet uses no preamble and has its payload randomised.
                qi.enableRandomPayload = true;
                qilist.Add(qi);
                // Leftover state from the previous case is cleared before the new packet loop is
                // queued.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.ContinuousMode, qilist);

                ObjComm.StartTestCase_V_1_3(0x33, CoilType.QiLowPower, SectionID.PowerTransfer_Inband, false, false, null, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.NotSpecified, CoilType.QiLowPower, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NA, CoilType.QiLowPower, true, true);

                // Blocks until the two status elements from AddStatusMsgs are seen or the
                // three-minute timing parameter runs out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is stored even if the wait ended without both messages, so
                // ValidateTest must handle missing packets.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QiLowPower));

            }

            ObjComm.Stop_Service(testCase.TestId);

            return Ok;
        }

        public bool ValidateTest()
        {
            bool Ok = false;

            // In manual mode neither branch runs, so no result is written and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    Ok = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return Ok;
        }


        /// <summary>
        /// Grades the capture as a chain in which each step needs the one before it. The
        /// power-transfer phase must be found before the Control Error packet is checked. The
        /// Control Error packet must be found before ADT/7o timing is checked, and the ADT/7o
        /// outcome decides how termination is checked. A missing link stops the chain, and a
        /// WARNING is added to the sub-result where it stopped.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Ok = false;
            try
            {
                QITestResult des = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult des_response = new QITestResult("TD_8_4_5 : Verify ADT/7o packet", 2);
                QITestResult term = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double AverageDLPowerRecvInMilliWatts = 0;

                // Looks for the measured power-transfer phase; 0 and 20 are passed through
                // unchanged to GetExpectedQIphase.
                QIPhaseControl id = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QiModePhase, 0, 20, ProDecodedMessage.MeasuredPowerTransfer);
                if (id != null)
                {

                    QIMsg id_resType = ObjComm.objhelper.GetExpectedPacketfromPhase(id, MsgType.ControlError, 1);
                    if (id_resType != null)
                    {
                        // The packet's start time is passed as both the start and the end of the
                        // timing range.
                        ModuleHelper.Map_TestResult_Index_Timing(des, id_resType.GlobalPktIndex, id_resType.dStartTime, id_resType.dStartTime);
                        des.UpdateTestResult(TestResult.PASS);

                        qITest.AddTest(des);

                        QIMsg adt_resType = ObjComm.objhelper.GetExpectedPacketfromPhase(id, MsgType.ADT_7o, 1);

                        if (adt_resType != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(des_response, adt_resType.GlobalPktIndex, adt_resType.dStartTime, adt_resType.dStartTime);
                            // Both bounds are strict, in the same time units as dStartTime. For
                            // example, with Control Error at 10.0 the window is 12.0 to 18.0:
                            // ADT/7o at 13.5 passes, while 11.0 or exactly 18.0 gives WARNING.
                            if (adt_resType.dStartTime < id_resType.dStartTime + 8 && adt_resType.dStartTime>(id_resType.dStartTime + 2))
                                des_response.UpdateTestResult(TestResult.PASS);
                            else
                                des_response.UpdateTestResult(TestResult.WARNING);
                            des_response.UpdateTestDesc("Tester sent ADT/7o packet at "+ModuleHelper.FormatTime((adt_resType.dStartTime), Units.SECONDS)+" Limits[ " + ModuleHelper.FormatTime((id_resType.dStartTime + 2), Units.SECONDS) + '~' + ModuleHelper.FormatTime((id_resType.dStartTime + 8), Units.SECONDS)+" ]");

                            // Every ADT/7o in the phase is collected, and the last one becomes the
                            // reference that termination is measured from.
                            List<QIMsg> Illegal_pkt = id.qIMsgs.FindAll(x => x.msgType==MsgType.ADT_7o);

                             if (Illegal_pkt.Count > 0)
                                adt_resType = Illegal_pkt.ElementAt((Illegal_pkt.Count - 1));
                            else
                                adt_resType = null;

                            des_response.UpdateTestDesc("Tester sent " + Illegal_pkt.Count + " consecutive ADT/7o packets.");

                            // 5000 and 3000 are passed to ValidateConsecutivePacketTiming as they
                            // stand, and its result is written into des_response.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(des_response, Illegal_pkt, 5000,3000);

                            qITest.AddTest(des_response);

                            // Takes the first REEnd anywhere in the capture that starts after the
                            // last ADT/7o.
                            QIMsg re_detected = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.REEnd && x.dStartTime > adt_resType.dStartTime);

                            if (re_detected != null)
                            {
                                ObjComm.objhelper.GetT_terminate(term, re_detected,adt_resType);
                                // Verify Disconnect time
                                QIMsg prevrec = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ReceivedPower, MsgCategory.DL, 0, re_detected.iMsgInd);
                                double re_start = re_detected.dStartTime;
                                double? rec;
                                // If there is no earlier ReceivedPower message, prevrec is null,
                                // rec becomes null, and the lifted comparison below is false, so
                                // no warning is added.
                                rec = re_start - prevrec?.dStartTime;
                                // Example: a ReceivedPower message at 40.0 and REEnd at 105.0 give
                                // a gap of 65, which is over 60, so the result is downgraded to
                                // WARNING.
                                if (rec > 60)
                                {
                                     term.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    term.UpdateTestResult(TestResult.WARNING);
                                }
                                qITest.AddTest(term);
                            }
                            else
                            {
                                term.UpdateTestDesc("BSUT didn't removed power signal");
                                term.UpdateTestResult(TestResult.WARNING);
                                qITest.AddTest(term);
                            }
                        }
                        else
                        {
                            // With no ADT/7o found, the last message of the phase becomes the
                            // reference for the termination check.
                            id_resType = id.qIMsgs.Last();

                            // The termination phase is searched from the power-transfer phase's
                            // index onward, so only a termination after that phase counts.
                            QIPhaseControl terminate = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QiTerminationPhase, id.index, 1, ProDecodedMessage.MeasuredPowerTransfer);
                            if (terminate != null)
                            {
                                QIMsg re_detected = ObjComm.objhelper.GetExpectedPacketfromPhase(terminate, MsgType.REEnd, 1);

                                // The ADT/7o message length is passed so the helper can relate the
                                // termination timing to that packet's size.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(term, id_resType, re_detected, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_7o));
                            }
                            else
                            {
                                term.UpdateTestDesc("BSUT didn't removed power signal");
                                term.UpdateTestResult(TestResult.WARNING);
                            }
                            qITest.AddTest(term);
                        }

                    }
                    else
                    {
                        des.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        des.UpdateTestResult(TestResult.WARNING);
                        qITest.AddTest(des);
                    }
                }
                else
                {
                    des.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/7o,Verify the setup and re run");
                    des.UpdateTestResult(TestResult.WARNING);
                    qITest.AddTest(des);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged with the test id. Sub-results added before the
                // failure stay in qITest, and Ok remains false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeString, testCase.TestId+ "--> ValidateTest()" + ex);
            }
            return Ok;
        }

        /// <summary>
        /// Builds the prompts used by waitforvalidMsgs in ExecuteTestcase: Control Error first and
        /// ADT/7o second, each with text for the received and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ely = new List<StatusMessageElement>
            {
                new StatusMessageElement(MsgType.ControlError, false, 1,MsgDecodedEnum.BSUTPOW)
            { strReceivedExpData = "Tester establishes Communication with BSUT.",
              strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
              },

                    new StatusMessageElement(MsgType.ADT_7o, false, 2,MsgDecodedEnum.BSUTPOW)
            { strReceivedExpData = "Tester sent ADT/7o data packet.",
              strNotreceivedExpData = "Tester yet to send ADT/7o data packet, please adjust the coil!" }
                };

            StatusMessage validateStatus = new StatusMessage(ely, 2);

            return validateStatus;
        }
    }

}
