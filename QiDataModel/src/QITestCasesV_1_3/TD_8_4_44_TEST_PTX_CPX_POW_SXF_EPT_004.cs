/*
 * Runs a compliance check in which the tester sends an EPT/oc data packet, then grades the power
 * transmitter's response from the captured messages. ExecuteTestcase loads the EPT_OC sequence and
 * starts test 44 on the small coil. It polls briefly, waits for messages with the prompts from
 * AddStatusMsgs, and appends the capture to qIvalidationhelpers. ValidateTest() then evaluates the
 * first stored capture through the two-argument overload. That overload adds three numbered
 * sub-results to the test's result object: the EPT/oc packet, the shutdown time and T_nextping.
 * testCase must be assigned before either step, and the helper list carries the capture from
 * execution to validation.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_004 : QiDataModel.QITestCases.iTestCase
    {
        #region Properties
        /// <summary>
        /// ExecuteTestcase and ValidateTest dereference TestId and TestResultObject from this
        /// without checking, so it has to be set beforehand.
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
        /// Filled only by ExecuteTestcase. ValidateTest evaluates just the first entry, and an
        /// empty list is reported as ERROR.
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
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_004()
        {
            // The tester link is obtained from GetTesterCommCfgObject(false), and the capture list
            // starts empty.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Stop_Service is outside the selection check, so the service started here is stopped
            // whether or not the test runs.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> testSequence = new List<byte>();

                // The EPT_OC sequence replaces the empty list above and makes the tester send the
                // packet validated later.
                testSequence = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_OC);

                ObjComm.StartTestCase_V_1_3(44, CoilType.SMALL, SectionID.CEA2_1_1_2, false, true, testSequence);
                ObjComm.Pol_UserInteractions(TestAction.START_POLLING, CoilType.SMALL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP_POLLING, CoilType.SMALL, true, true);
                // Polling runs for WaitFor(500) and is stopped before the wait. The wait gets the
                // DISC_PACKET expectation and its prompts from AddStatusMsgs.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //To update the appropriate compliance Id, SubtestID, Packet Id.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SMALL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        /// <summary>
        /// Nothing is evaluated in manual mode; false is returned and the result object keeps its
        /// current state.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The object's own TestResult, after the inner overload has added its
                    // sub-results, is written back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture was stored, for example because the test was not selected in
                    // ExecuteTestcase.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return result;
        }

        /// <summary>
        /// Produces sub-results 1 to 3 in order. An exception, such as one from a missing EP or
        /// PreEP or from Last() on an empty sequence, is logged by the catch and leaves only the
        /// sub-results added before it. The return value stays false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            QITestResult TestResult_Packet = new QITestResult("TD_8_4_44 : Verify EPT/oc packet", 1);
            QITestResult TestResult_Tnextping = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
            QITestResult TestResult_Shutdowntime = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
            double T_nextpinginTime = 0;

            try
            {
                //----------------------- From NEGO phase extracting disc packet----------------------- 
                var NEGOqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.DISC_PACKET);
                // The negotiation phase is found from index 0 by its DISC_PACKET. Its index is the
                // starting point for the later end-power and power-transfer searches.
                if (NEGOqiphase != null)
                {
                    // The latest DISC_PACKET in the phase is taken. With none present, Last()
                    // throws and no sub-result is added.
                    var disc = NEGOqiphase.qIMsgs.FindAll(x => x.msgType == MsgType.DISC_PACKET).Last();
                    if (disc != null)
                    {
                        var itme = ObjComm.objhelper.GetQIdecodedElement(disc.iMsgElements, MsgDecodedEnum.DISCRL_PACKET);
                        // Unlike the T_nextping fallback below, the packet result maps the
                        // DISC_PACKET's start time for both timing values.
                        ModuleHelper.Map_TestResult_Index_Timing(TestResult_Packet, disc.GlobalPktIndex, disc.dStartTime, disc.dStartTime);
                        // The EPT/oc packet is accepted only when the decoded DISCRL_PACKET value
                        // is 5. Any other value is ERROR.
                        if (itme.ParamValue == 5)
                        {
                            TestResult_Packet.UpdateTestResult(TestResult.PASS);
                            TestResult_Packet.UpdateTestDesc("Tester sent EPT/oc data packet at " + ModuleHelper.FormatTime(disc.dStartTime));
                        }
                        else
                        {
                            TestResult_Packet.UpdateTestResult(TestResult.ERROR);
                            TestResult_Packet.UpdateTestDesc("Tester unable to send EPT/oc data packet");
                        }
                        qITest.AddTest(TestResult_Packet);


                        //----------------------- From EPT phase extracting End power packet----------------------- 
                        var EPTqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.END_PWR_PHASE, NEGOqiphase.index, 0, MsgType.xEPT);

                        if (EPTqiphase != null)
                        {
                            #region Test case 1
                            var EP = EPTqiphase.qIMsgs.Find(x => x.msgType == MsgType.SXFEND_PWR_PACKET);
                            // PreEP is the most recent transmitted PT_VALUE_PACKET before EP's
                            // message index across the whole capture, and the shutdown time is
                            // measured from it.
                            var PreEP = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.PT_VALUE_PACKET, MsgCategory.MSG_TX, 0, EP.iMsgInd);
                            ModuleHelper.Map_TestResult_Index_Timing(TestResult_Shutdowntime, PreEP.GlobalPktIndex, EP.dStartTime, PreEP.dStartTime);

                            var QI_DiffEPT_Cfgpacket = EP.dStartTime;
                            // Example: EP starting at 20.0 s and PreEP at 5.0 s gives 15.0, which
                            // is under 60, so PASS. A gap of 61.0 would be ERROR.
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
                            // A missing end-power phase marks the shutdown check FAIL.
                            TestResult_Shutdowntime.UpdateTestResult(TestResult.FAIL);
                            TestResult_Shutdowntime.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(TestResult_Shutdowntime);
                        }
                        #endregion

                        #region Test Case 2

                        // Looks for a power-transfer phase after negotiation with the
                        // crossover-voltage search, using the arguments 1, SignalStrength, 0.025
                        // and 2.8.
                        var PP = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PWR_TRANS_PHASE, NEGOqiphase.index, 1, MsgType.SignalStrength, 0.025, 2.8);

                        if (PP != null)
                        {
                            var ptpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PP, MsgType.SignalStrength, 0);
                            // Measured from the DISC_PACKET's stop to the first SignalStrength
                            // packet's start. Example: 8.0 s to 9.4 s gives 1.4 s and passes;
                            // anything under 1.0 is FAIL.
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
                            // Without a power-transfer phase, T_nextping is estimated only when
                            // the end-power phase exists; otherwise it is FAIL.
                            if (EPTqiphase != null)
                            {
                                double PingingTimeInMSVal = -1;
                                // The end time is the last RTDataStore_Rect entry's TimeStamp
                                // divided by 100000000. An empty store throws into the catch.
                                double FWmsgInterfaceTime = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000;

                                var quitbleadyPwr = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.TEST_FAIL);
                                if (quitbleadyPwr != null)
                                {
                                    // Algebraically this equals quitbleadyPwr.dStartTime minus
                                    // disc.dStopTime, so the first TEST_FAIL assertion marks the
                                    // end. Example: 15.2 - 14.6 = 0.6, which gives ERROR.
                                    PingingTimeInMSVal = FWmsgInterfaceTime - (FWmsgInterfaceTime - quitbleadyPwr.dStartTime) - disc.dStopTime; //From QI Python script: queryTimingForHalfBridgeOn_PingResponse
                                }
                                else
                                {
                                    // With no failing assertion, the span runs all the way to the
                                    // end time.
                                    PingingTimeInMSVal = FWmsgInterfaceTime - disc.dStopTime; //From QI Python script: queryTimingForPingResponse_halfBridgeOn
                                }

                                // On this estimated path a value under 1.0 is ERROR, not FAIL as
                                // in the measured path.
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

                                // Only this estimated path maps timing from the DISC_PACKET, with
                                // its stop and start times.
                                ModuleHelper.Map_TestResult_Timing(TestResult_Tnextping, disc.dStopTime, disc.dStartTime);
                            }
                            else
                            {
                                TestResult_Tnextping.UpdateTestResult(TestResult.FAIL);
                                TestResult_Tnextping.UpdateTestDesc("Power transmitter failed to detach");
                            }
                        }
                        // Added after the packet and shutdown results on every path that gets this
                        // far.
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
                    // When no negotiation phase is found, only the packet sub-result is added,
                    // marked ERROR.
                    TestResult_Packet.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    TestResult_Packet.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TestResult_Packet);
                }
            }
            catch (Exception ex)
            {
                // Logs the test id and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Builds the single expectation used by the wait in ExecuteTestcase: a DISC_PACKET decoded
        /// as DISCRL_PACKET, with the EPT/oc texts for the received and missing cases, wrapped with
        /// unit number 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> enumData_StatusMsgsList = new List<StatusMessageElement>();
            StatusMessageElement NEGO_DISCMessage = new StatusMessageElement(MsgType.DISC_PACKET, false, 1, MsgDecodedEnum.DISCRL_PACKET);
            NEGO_DISCMessage.strReceivedExpData = "Tester sent EPT/oc data packet.";
            NEGO_DISCMessage.strNotreceivedExpData = "Tester yet to send EPT/oc data packet, please adjust the coil!";
            enumData_StatusMsgsList.Add(NEGO_DISCMessage);

            StatusMessage Statusupdatemessage = new StatusMessage(enumData_StatusMsgsList, 1);//unitnumber should be of PTU
            return Statusupdatemessage;
        }
        #endregion
    }//end of class

}
