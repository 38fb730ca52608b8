/*
 * Runs a Qi tester scenario that loops one injected packet of type Proprietary_1e during power
 * transfer and grades what was captured. ExecuteTestcase opens the tester service and queues the
 * packet with a payload from UpdatePayload and random payload enabled. It then issues the start
 * and end prompts, waits for the messages listed by AddStatusMsgs, and stores the capture in a
 * QIvalidationhelper. ValidateTest reads the first stored capture and adds up to three sub-results
 * to the test's own result: control error present, Proprietary_1e count and decoded type, and
 * Proprietary_1e timing relative to the control error. The caller must set testCase before either
 * method runs.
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
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_002 : iTestCase
    {
        TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run appends one capture here, but ValidateTest only ever reads
        /// index 0.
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
        /// Gets the tester communication object from its static accessor and starts with an empty
        /// capture list. testCase is left null for the caller to assign.
        /// </summary>
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path, and results come from ValidateTest. Stop_Service is reached
        /// whether or not the test is selected, matching the Start_Service call before the check.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool iRetValue = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //vendor packet injection                
                List<QiPacket> packetSendPacket = new List<QiPacket>();
                QiPacket objpacket = new QiPacket(5.0, 0x00, 0x18, 0, false);
                objpacket.payload = new List<byte>();
                // The payload comes from UpdatePayload(24) rather than fixed bytes, and
                // enableRandomPayload is switched on for this packet.
                objpacket.payload.AddRange(ObjComm.objhelper.UpdatePayload(24));
                objpacket.PreambleCount = 0;
                objpacket.enableRandomPayload = true;
                packetSendPacket.Add(objpacket);

                //for Runtime exception clearing all packets before sending packet
                ObjComm.objTester.ClearPrevTestCase();

                // The loop is queued after the previous test case is cleared and before
                // StartTestCase_V_1_3, so it is in place when the start prompt is raised.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.UnknownMode, packetSendPacket);


                ObjComm.StartTestCase_V_1_3(6, CoilType.PRIMARY, SectionID.UndefinedSection);
                ObjComm.Pol_UserInteractions(TestAction.StartTestCase, CoilType.PRIMARY, true);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.EndTestCase, CoilType.PRIMARY, true);
                // Waits for the two messages built by AddStatusMsgs, passing the current
                // iFWmsupdateCount. The capture is read only after this returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The stored helper is tagged primary coil with no compliance subtest, and
                // Getupdatedmsgs is called only once, after the wait.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

               
            }

            ObjComm.Stop_Service(testCase.TestId, null);
            return iRetValue;
        }

        public bool ValidateTest()
        {
            bool bRetValue = false;

            // Manual mode skips grading entirely and returns false without touching the result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The test's own TestResultObject is given as qITest, so sub-results land on
                    // it directly before its TestResult is passed back to UpdateTestResult.
                    bRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture, for example because the test was not selected, fails the whole
                    // test with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return bRetValue;
        }
        /// <summary>
        /// Always returns false, so the grade lives in the sub-results added to qITest. Without a
        /// matching power transfer phase, or without a control error, only fod2test2 is added;
        /// otherwise all three are. An exception before the AddTest calls leaves qITest without any
        /// of them.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;
            QITestResult fod2test1 = new QITestResult("TD_8_4_6 : Verify Proprietary/1e Packet", 1),
                   fod2test2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2),
                   fod2test3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);
            try
            {
                // The phase search is keyed on Proprietary_1e. Null means no such power transfer
                // phase was found, and fod2test2 carries the failure.
                QIPhaseControl PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.Proprietary_1e);
                if (PT != null)
                {
                    
                        QIMsg CERR = ObjComm.objhelper.GetExpectedPacketfromPhase(PT, MsgType.ControlError, 1);
                        if (CERR != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(fod2test2, CERR.GlobalPktIndex, CERR.dStartTime, CERR.dStartTime);
                            fod2test2.UpdateTestResult(TestResult.PASS);
                            List<QIMsg> RPPMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(PT.qIMsgs, MsgType.Proprietary_1e);
                            // Five or more packets pass fod2test1, and fewer give No_Test_Result.
                            // Both this result and the count description are provisional, because
                            // a packet found below is graded again.
                            if (RPPMsgs.Count >= 5)
                            {
                                fod2test1.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(fod2test1, RPPMsgs.First().GlobalPktIndex, RPPMsgs.First().dStartTime, RPPMsgs.First().dStartTime);
                            }
                            else
                                fod2test1.UpdateTestResult(TestResult.No_Test_Result);

                            fod2test1.UpdateTestDesc("Tester sent " + RPPMsgs.Count + " PROP packets");

                            QIMsg RPP = ObjComm.objhelper.GetExpectedPacketfromPhase(PT, MsgType.Proprietary_1e, 1);

                            if (RPP != null)
                            {
                                // The window is strict on both ends and measured from the control
                                // error's start. With CERR at 50.0, a packet at 53.0 passes and
                                // one at 52.0 or 58.0 fails.
                                if (RPP.dStartTime < CERR.dStartTime + 8.0 && RPP.dStartTime > CERR.dStartTime + 2.0)
                                    fod2test3.UpdateTestResult(TestResult.PASS);
                                else
                                    fod2test3.UpdateTestResult(TestResult.FAIL);

                                fod2test3.UpdateTestDesc("Tester sent Proprietary/1e packet at " + ModuleHelper.FormatTime(RPP.dStartTime, Units.Milli_Seconds) + " Limits[ " + ModuleHelper.FormatTime(CERR.dStartTime + 2.0, Units.Milli_Seconds) + "~" + ModuleHelper.FormatTime(CERR.dStartTime + 8.0, Units.Milli_Seconds) + " ]");

                                //Validating Successive PROP packet transmission.
                                List<QIMsg> RPPacketsinPT = PT.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_1e);
                                // Uses every Proprietary_1e message in the phase. This helper
                                // writes to fod2test3 after the window check has already set it.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(fod2test3, RPPacketsinPT, 5000, 3000);

                                // Reads the decoded message-type element from the packet, whose
                                // value must equal the Proprietary_1e enum value cast to a byte.
                                QIMsgElement rppdecel = ObjComm.objhelper.GetQIdecodedElement(RPP.iMsgElements, MsgDecodedEnum.MessageType);
                                if (rppdecel.ParamValue == (byte)MsgType.Proprietary_1e)
                                {
                                    // Overwrites the count-based result and description from
                                    // above, so a found packet with the right decoded type passes
                                    // fod2test1 even with fewer than five packets. For example, 3
                                    // packets first give No_Test_Result, then PASS here.
                                    fod2test1.UpdateTestResult(TestResult.PASS);
                                    fod2test1.UpdateTestDesc("Tester sent " + RPP.msgType + " at " + ModuleHelper.FormatTime(RPP.dStartTime, Units.Milli_Seconds));
                                }
                                else
                                {
                                    // In the same way, a wrong decoded type fails fod2test1 even
                                    // when five or more packets were counted.
                                    fod2test1.UpdateTestResult(TestResult.FAIL);
                                    fod2test1.UpdateTestDesc("Tester unable to send Prop 0x18 data packet");
                                }
                            }
                            else
                            {
                                fod2test3.UpdateTestResult(TestResult.FAIL);
                                fod2test3.UpdateTestDesc("Tester failed to send Proprietary Packet .");
                            }

                            // Reached only after a control error was found, so all three
                            // sub-results are recorded together.
                            qITest.AddTest(fod2test1);
                            qITest.AddTest(fod2test2);
                            qITest.AddTest(fod2test3);

                        }
                        else
                        {
                            fod2test2.UpdateTestResult(TestResult.FAIL);
                            fod2test2.UpdateTestDesc("Tester failed to send Control error Packet .");
                            qITest.AddTest(fod2test2);
                        }
                   
                }
                else
                {
                    // Without the phase, neither the packet count nor the timing is examined, and
                    // only fod2test2 is recorded.
                    fod2test2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x18 packets.");
                    fod2test2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(fod2test2);
                }

            }
            catch (Exception ex)
            {
                // Logs the exception with the test id and falls through to return false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }

        /// <summary>
        /// Lists the two messages the wait watches for, control error then Proprietary_1e, each
        /// with operator text for when it has or has not yet arrived. The numbers are passed to
        /// StatusMessageElement and StatusMessage as they stand.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //adding status msg for packets to receive.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement element0 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MessageType) { strReceivedExpData = "Tester establishes Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" }; ;
            statusMessageElements.Add(element0);

            StatusMessageElement element1 = new StatusMessageElement(MsgType.Proprietary_1e, false, 2, MsgDecodedEnum.MessageType) { strReceivedExpData = "Tester sent Proprietary data packet.", strNotreceivedExpData = "Tester yet to send Proprietary data packet, please adjust the coil!" }; ;
            statusMessageElements.Add(element1);

            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
