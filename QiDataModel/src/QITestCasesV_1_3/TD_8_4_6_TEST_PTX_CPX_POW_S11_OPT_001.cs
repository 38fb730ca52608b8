/*
 * Runs one Qi tester scenario that loops a single injected packet of type _5 (called CHS in this
 * code's messages) during power transfer, then grades what was captured. ExecuteTestcase opens the
 * tester service and queues the packet. It then issues the start and end prompts, waits until the
 * messages listed by AddStatusMsgs appear, and stores the capture in a QIvalidationhelper.
 * ValidateTest later reads the first stored capture and adds up to three sub-results to the test's
 * own result: control error present, CHS count, and CHS timing relative to the control error. The
 * caller must set testCase before either method runs.
 */
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_001 : iTestCase
    {
        TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture here on each run, but ValidateTest reads only index
        /// 0, so a reused instance keeps grading its first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        private QI_TesterCommCfg m_ObjComm = null;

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

        /// <summary>
        /// Both collaborators are ready once the object is built, so testCase is the only property
        /// left for the caller to assign.
        /// </summary>
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path, and the outcome is read later through ValidateTest.
        /// Stop_Service runs whether or not the test is selected, so it always pairs with the
        /// Start_Service call.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool iRetValue = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //charge status packet injection
                List<QiPacket> packetSendPacket = new List<QiPacket>();
                // The loop list holds just this one packet, so it is the only data packet the
                // tester repeats.
                QiPacket objpacket = new QiPacket(5.0, 0x00, 0x05, 0, false);
                objpacket.payload = new List<byte>() { 0x32 };
                objpacket.PreambleCount = 0;

                packetSendPacket.Add(objpacket);

                //for Runtime exception clearing all packets before sending packet
                ObjComm.objTester.ClearPrevTestCase();

                // The loop is queued before the test case is started, so it is already in place
                // when the start prompt is issued.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.UnknownMode, packetSendPacket);
           
                ObjComm.StartTestCase_V_1_3(6, CoilType.PRIMARY, SectionID.UndefinedSection);
                ObjComm.Pol_UserInteractions(TestAction.StartTestCase, CoilType.PRIMARY, true);
                // This pause sits between the start and end prompts. The capture is not read until
                // waitforvalidMsgs below returns.
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.EndTestCase, CoilType.PRIMARY, true);                               
                // Blocks on the expected-message list from AddStatusMsgs, passing the current
                // iFWmsupdateCount along with 10 and 180 unchanged.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Getupdatedmsgs is read only after the wait, so the helper holds whatever was
                // captured by then, tagged primary coil with no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

             
            }

            ObjComm.Stop_Service(testCase.TestId, null);
            return iRetValue;
        }

        public bool ValidateTest()
        {
            bool bRetValue = false;

            // In manual mode nothing is written to the result and false comes back.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // testCase.TestResultObject is passed as qITest, so the sub-results are added
                    // straight onto the test's own result. Its TestResult is then handed back to
                    // UpdateTestResult.
                    bRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, for example because
                    // the test was not selected, so the whole test fails with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return bRetValue;
        }
        /// <summary>
        /// Always returns false, so the grade lives only in the sub-results added to qITest. If no
        /// phase or no control error is found, only cstest2 is added; otherwise all three are. If
        /// anything throws before the AddTest calls, nothing is added and the exception reaches
        /// only the debug log.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;
            QITestResult cstest1 = new QITestResult("TD_8_4_6 : Verify Charge Status Packet", 1),
                   cstest2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2),
                   cstest3 = new QITestResult("TD_8_4_6 : Measure timing of CHS packet ", 3);
            try
            {
                // The power transfer phase search is keyed on CHS packets. A null result fails
                // cstest2 with the phase message below.
                QIPhaseControl PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType._5);
                if (PT != null)
                {
                   
                        QIMsg CERR = ObjComm.objhelper.GetExpectedPacketfromPhase(PT, MsgType.ControlError, 1);
                        if (CERR != null)
                        {
                            cstest2.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(cstest2, CERR.GlobalPktIndex, CERR.dStartTime, CERR.dStartTime);
                            List<QIMsg> CHSMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(PT.qIMsgs, MsgType._5);
                            // Five or more CHS packets pass cstest1, while fewer leave it with
                            // No_Test_Result rather than FAIL. For example, 4 captured packets
                            // give No_Test_Result and the description "Tester sent 4 CHS packets".
                            if (CHSMsgs.Count >= 5)
                            {
                                cstest1.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(cstest1, CHSMsgs.First().GlobalPktIndex, CHSMsgs.First().dStartTime, CHSMsgs.First().dStartTime);
                            }
                            else
                                cstest1.UpdateTestResult(TestResult.No_Test_Result);
                            cstest1.UpdateTestDesc("Tester sent " + CHSMsgs.Count + " CHS packets");

                            QIMsg CHS = ObjComm.objhelper.GetExpectedPacketfromPhase(PT, MsgType._5, 1);

                            if (CHS != null)
                            {
                                 ObjComm.objhelper.VerifyChargeStatusPacket(cstest1, CHS,50);
                                // Both bounds are strict offsets from the control error's start
                                // time. With CERR at 100.0, a CHS at 105.0 passes, while one at
                                // 102.0 or 108.0 fails.
                                if (CHS.dStartTime < CERR.dStartTime + 8.0 && CHS.dStartTime > CERR.dStartTime + 2.0)
                                    cstest3.UpdateTestResult(TestResult.PASS);
                                else
                                    cstest3.UpdateTestResult(TestResult.FAIL);
                                cstest3.UpdateTestDesc("Tester sent CHS packet at " + ModuleHelper.FormatTime(CHS.dStartTime, Units.Milli_Seconds) + " Limits[ " + ModuleHelper.FormatTime(CERR.dStartTime + 2.0, Units.Milli_Seconds) + "~" + ModuleHelper.FormatTime(CERR.dStartTime + 8.0, Units.Milli_Seconds) + " ]");

                                // Collects every CHS message in the phase by type for the
                                // consecutive-timing check, which then writes to cstest3 after the
                                // window result above.
                                List<QIMsg> CHSconstlist = PT.qIMsgs.FindAll(x => x.msgType == MsgType._5);
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(cstest3, CHSconstlist, 5000, 3000);

                            }
                            else
                            {
                                cstest3.UpdateTestResult(TestResult.FAIL);
                                cstest3.UpdateTestDesc("Tester failed to send Charge Status Packet .");
                            }

                            // All three sub-results are added only on this path, where a control
                            // error was found.
                            qITest.AddTest(cstest1);
                            qITest.AddTest(cstest2);
                            qITest.AddTest(cstest3);

                        }
                        else
                        {
                            cstest2.UpdateTestResult(TestResult.FAIL);
                            cstest2.UpdateTestDesc("Tester failed to send Control error Packet .");
                            qITest.AddTest(cstest2);
                        }
                   
                }
                else
                {
                    cstest2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 CHS packets.");
                    cstest2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(cstest2);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the test id. retValue stays false, and any
                // sub-results not yet added are dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }

        /// <summary>
        /// Builds the list of messages that waitforvalidMsgs waits for. Each element carries
        /// operator text for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //adding status msg for packets to receive.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement element0 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MessageType) { strReceivedExpData = "Tester establishes Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" }; ;
            statusMessageElements.Add(element0);

            StatusMessageElement element1 = new StatusMessageElement(MsgType._5, false, 2, MsgDecodedEnum.MessageType) { strReceivedExpData = "Tester sent CHS data packet.", strNotreceivedExpData = "Tester yet to send CHS data packet, please adjust the coil!" }; ;
            statusMessageElements.Add(element1);

            return new StatusMessage(statusMessageElements, 2);
        }

    }
}
