/*
 * Runs a compliance check in which the tester sends an EPT/ov data packet, then judges from the
 * captured messages whether the power transmitter reacted correctly. ExecuteTestcase drives the
 * tester: it loads the EPT_OV sequence, starts test 44 on the small coil, polls briefly, waits for
 * valid messages and stores the capture as a QIvalidationhelper. ValidateTest() must run after
 * that. It passes the first stored helper to the two-argument ValidateTest, which adds up to three
 * numbered sub-results to the test's result object: the packet check, the shutdown time and
 * T_nextping. The testCase details must be set before either method is called, and the helper list
 * is the only state that links the two steps.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_003 : QiDataModel.QITestCases.iTestCase
    {
        #region Properties
        /// <summary>
        /// Both ExecuteTestcase and ValidateTest read TestId and TestResultObject from this without
        /// a null check, so it must be assigned first.
        /// </summary>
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

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one helper, but ValidateTest reads only
        /// index 0, so later appends from repeated runs are not evaluated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_003()
        {
            // The list starts empty so that ValidateTest can tell when nothing was captured.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Start_Service and Stop_Service bracket the run with the test id. Stop_Service sits
            // outside the if, so it runs even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected test skips the run and leaves qIvalidationhelpers empty, which
            // ValidateTest later reports as ERROR.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> testSequence = new List<byte>();

                // The empty list created above is replaced by the sequence returned for EPT_OV,
                // which makes the tester send the packet that ValidateTest looks for.
                testSequence = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_OV);

                ObjComm.StartTestCase_V_1_3(44, CoilType.SMALL, SectionID.CEA2_1_1_2, false, true, testSequence);
                ObjComm.Pol_UserInteractions(TestAction.START_POLLING, CoilType.SMALL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP_POLLING, CoilType.SMALL, true, true);
                // Polling is started and stopped around WaitFor(500) before the wait for messages.
                // The wait receives AddStatusMsgs, which names DISC_PACKET as the expected message
                // together with its prompt texts.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //To update the appropriate compliance Id, SubtestID, Packet Id.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SMALL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        /// <summary>
        /// In manual mode nothing is evaluated: the result object is left untouched and false is
        /// returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the inner ValidateTest has added its sub-results, the object's own
                    // TestResult value is written back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase stored no capture, for example because the test
                    // was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return result;
        }

        /// <summary>
        /// Adds sub-results to qITest in the order packet, shutdown time, T_nextping. Any
        /// exception, such as a missing EP or PreEP or an empty match for Last(), is logged by the
        /// catch and stops further sub-results from being added. Sub-results added before the throw
        /// stay in place. The returned value stays false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            QITestResult TestResult_Packet = new QITestResult("TD_8_4_44 : Verify EPT/ov packet", 1);
            QITestResult TestResult_Tnextping = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
            QITestResult TestResult_Shutdowntime = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
            double T_nextpinginTime = 0;

            try
            {
                //----------------------- From NEGO phase extracting disc packet----------------------- 
                var NEGOqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.DISC_PACKET);
                // The negotiation phase is searched from index 0 for one that contains a
                // DISC_PACKET. Its index later bounds the searches for the end-power and
                // power-transfer phases.
                if (NEGOqiphase != null)
                {
                    // The last DISC_PACKET in the phase is used. If there is none, Last() throws
                    // and the catch logs it without adding any sub-result.
                    var disc = NEGOqiphase.qIMsgs.FindAll(x => x.msgType == MsgType.DISC_PACKET).Last();
                    if (disc != null)
                    {
                        var itme = ObjComm.objhelper.GetQIdecodedElement(disc.iMsgElements, MsgDecodedEnum.DISCRL_PACKET);
                        ModuleHelper.Map_TestResult_Index_Timing(TestResult_Packet, disc.GlobalPktIndex, disc.dStartTime, disc.dStopTime);
                        // Only a decoded DISCRL_PACKET value of 4 is accepted as the EPT/ov
                        // packet. Any other value gives ERROR rather than FAIL.
                        if (itme.ParamValue == 4)
                        {
                            TestResult_Packet.UpdateTestResult(TestResult.PASS);
                            TestResult_Packet.UpdateTestDesc("Tester sent EPT/ov data packet at " + ModuleHelper.FormatTime(disc.dStartTime));
                        }
                        else
                        {
                            TestResult_Packet.UpdateTestResult(TestResult.ERROR);
                            TestResult_Packet.UpdateTestDesc("Tester unable to send EPT/ov data packet");
                        }
                        qITest.AddTest(TestResult_Packet);



                        //----------------------- From EPT phase extracting End power packet----------------------- 
                        var EPTqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.END_PWR_PHASE, NEGOqiphase.index, 0, MsgType.xEPT);

                        if (EPTqiphase != null)
                        {
                            #region Test case 1
                            var EP = EPTqiphase.qIMsgs.Find(x => x.msgType == MsgType.SXFEND_PWR_PACKET);
                            // PreEP is the last transmitted PT_VALUE_PACKET before EP's message
                            // index in the full capture. The shutdown time runs from PreEP's start
                            // to EP's start.
                            var PreEP = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.PT_VALUE_PACKET, MsgCategory.MSG_TX, 0, EP.iMsgInd);
                            ModuleHelper.Map_TestResult_Index_Timing(TestResult_Shutdowntime, PreEP.GlobalPktIndex, EP.dStartTime, PreEP.dStartTime);

                            var QI_DiffEPT_Cfgpacket = EP.dStartTime;
                            // Example: PreEP starting at 3.0 s and EP at 12.5 s gives 9.5, within
                            // the 60 s limit, so PASS. A gap of 75.0 would give ERROR.
                            double? Timing_Diff = QI_DiffEPT_Cfgpacket - PreEP?.dStartTime;

                            double limit = 60;
                            if (Timing_Diff > limit)
                            {
                                TestResult_Shutdowntime.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                TestResult_Shutdowntime.UpdateTestResult(TestResult.ERROR);
                            }
                            else
                            {
                                TestResult_Shutdowntime.UpdateTestResult(TestResult.PASS);
                                TestResult_Shutdowntime.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.");
                            }
                            qITest.AddTest(TestResult_Shutdowntime);
                        }
                        else
                        {
                            // Without an end-power phase the shutdown check is FAIL, not ERROR.
                            TestResult_Shutdowntime.UpdateTestResult(TestResult.FAIL);
                            TestResult_Shutdowntime.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(TestResult_Shutdowntime);
                        }
                        #endregion

                        #region Test Case 2

                        // Test case 2 searches for a power-transfer phase after negotiation, using
                        // the crossover-voltage lookup with the arguments 1, SignalStrength, 0.025
                        // and 2.8.
                        var PP = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PWR_TRANS_PHASE, NEGOqiphase.index, 1, MsgType.SignalStrength, 0.025, 2.8);

                        if (PP != null)
                        {
                            var ptpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PP, MsgType.SignalStrength, 0);
                            // T_nextping runs from the end of the DISC_PACKET to the phase's first
                            // SignalStrength packet. Example: a stop at 10.2 s and a start at 11.5
                            // s give 1.3 s, which passes; 0.8 s would FAIL.
                            T_nextpinginTime = ptpacket.dStartTime - disc.dStopTime;
                            if (T_nextpinginTime >= 1.0)
                                TestResult_Tnextping.UpdateTestResult(TestResult.PASS);
                            else
                                TestResult_Tnextping.UpdateTestResult(TestResult.FAIL);

                            TestResult_Tnextping.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(T_nextpinginTime) + ", Limit : >=1s");
                            ModuleHelper.Map_TestResult_Index_Timing(TestResult_Tnextping, ptpacket.GlobalPktIndex, ptpacket.dStartTime, ptpacket.dStartTime);
                        }
                        else
                        {
                            // With no power-transfer phase, T_nextping is estimated only if an
                            // end-power phase was found; otherwise it is FAIL.
                            if (EPTqiphase != null)
                            {
                                double PingingTimeInMSVal = -1;
                                // The TimeStamp of the last RTDataStore_Rect entry, divided by
                                // 100000000, serves as the end time. An empty store makes Last()
                                // throw into the catch.
                                double FWmsgInterfaceTime = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000;

                                var quitbleadyPwr = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.TEST_FAIL);
                                if (quitbleadyPwr != null)
                                {
                                    // The expression reduces to quitbleadyPwr.dStartTime minus
                                    // disc.dStopTime, so the first failing FW assertion marks the
                                    // end. Example: 12.0 - 10.5 = 1.5, which passes.
                                    PingingTimeInMSVal = FWmsgInterfaceTime - (FWmsgInterfaceTime - quitbleadyPwr.dStartTime) - disc.dStopTime; //From QI Python script: queryTimingForHalfBridgeOn_PingResponse
                                }
                                else
                                {
                                    // With no failing assertion, the whole span from the end of
                                    // the DISC_PACKET to the end time counts.
                                    PingingTimeInMSVal = FWmsgInterfaceTime - disc.dStopTime; //From QI Python script: queryTimingForPingResponse_halfBridgeOn
                                }

                                // On this estimated path a value below 1.0 reports ERROR, whereas
                                // the measured path reports FAIL.
                                if (PingingTimeInMSVal >= 1.0)
                                {
                                    TestResult_Tnextping.UpdateTestResult(TestResult.PASS);
                                    TestResult_Tnextping.UpdateTestDesc("T_nextping is > 1sec");
                                }
                                else
                                {
                                    TestResult_Tnextping.UpdateTestResult(TestResult.ERROR);
                                    TestResult_Tnextping.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet");
                                }
                            }
                            else
                            {
                                TestResult_Tnextping.UpdateTestResult(TestResult.FAIL);
                                TestResult_Tnextping.UpdateTestDesc("Power transmitter failed to detach");
                            }
                        }
                        // The T_nextping result is added on every path that reaches here, after
                        // the packet and shutdown results.
                        qITest.AddTest(TestResult_Tnextping);
                        #endregion
                    }
                    else
                    {
                        TestResult_Packet.UpdateTestResult(TestResult.ERROR);
                        TestResult_Packet.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(TestResult_Packet);
                    }
                }
                else //Adding this to display error in FW
                {
                    // A missing negotiation phase adds only the packet sub-result, marked ERROR.
                    TestResult_Packet.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    TestResult_Packet.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TestResult_Packet);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the test id and the full exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Describes the one message the wait in ExecuteTestcase expects: a DISC_PACKET decoded as
        /// DISCRL_PACKET, with the text shown once it arrives and the prompt shown while it is
        /// missing. The list is wrapped in a StatusMessage with unit number 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> enumData_StatusMsgsList = new List<StatusMessageElement>();
            StatusMessageElement NEGO_DISCMessage = new StatusMessageElement(MsgType.DISC_PACKET, false, 1, MsgDecodedEnum.DISCRL_PACKET);
            NEGO_DISCMessage.strReceivedExpData = "Tester sent EPT/ov data packet.";
            NEGO_DISCMessage.strNotreceivedExpData = "Tester yet to send EPT/ov data packet, please adjust the coil!";
            enumData_StatusMsgsList.Add(NEGO_DISCMessage);

            StatusMessage Statusupdatemessage = new StatusMessage(enumData_StatusMsgsList, 1);//unitnumber should be of PTU
            return Statusupdatemessage;
        }
        #endregion
    }
}
