/*
 * Runs one test in which the tester loops an extended-proprietary (EPT) packet to the base station
 * under test (BSUT), then grades the capture for an EPT/if header. ExecuteTestcase loads one
 * ext_proprietary packet and starts the section-10 test. It then has the operator remove and
 * re-place the coil, waits for the expected status messages and stores the capture as a
 * QIvalidationhelper. ValidateTest grades the first stored helper into up to three sub-results:
 * the EPT_if header check, the timing of the consecutive EPT packets, and T-terminate against the
 * station's ID07 message. Validation depends on ExecuteTestcase having filled the helper list
 * first.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_003 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;

        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_003()
        {
            // The QI_TesterCommCfg factory supplies the configuration, and ObjComm can swap it.
            // Each tester call here goes through the current object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            // The empty list lets ExecuteTestcase append and lets ValidateTest test Count without
            // a null check.
            _qivalidation = new List<QIvalidationhelper>();
        }

        private TestCaseDetails testObj = null;

        /// <summary>
        /// Retrieves or sets TestCase Details
        /// </summary>
        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Retrieves or Sets TelroTra object
        /// </summary>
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

        /// <summary>
        /// Gets one entry per completed capture, but only index 0 is ever graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Retrieves or Sets QIvalidationhelper 
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Executes Testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Stays false since nothing sets it; results are written to testCase.TestResultObject.
            bool m_bRetFlag = false;

            // Start_Service and Stop_Service bracket the selection check, so they run even for an
            // unselected test that captures nothing.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();

                // Builds the single looped packet: an ext_proprietary header, a one-byte payload
                // and PreambleCount set to 0. Grading expects the decoded EPP header to equal
                // EPP_header.EPT_if.
                QiPacket p1 = new QiPacket(5.0, (byte)0, (byte)(Header_Types.ext_proprietary), 0x00, false, false);
                p1.payload = new List<byte>() { (byte)2 };
                p1.PreambleCount = 0;
                packets.Add(p1);

                // Clears the tester's previous test case before the new packet list is looped.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, default(ModeFieldValues), packets);

                // Starts test 51 in section 10 on a WPC coil. The coil is then removed and, after
                // a 500 wait, placed back on the BSUT, so the capture starts from the coil being
                // placed again.
                ObjComm.StartTestCase_V_1_3(51, AppFrameWork.CoilType.WPC, SectionID.Section_10, false, false, null, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.Remove_Coil, AppFrameWork.CoilType.WPC, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil_BSUT, AppFrameWork.CoilType.WPC, true, true);
                // Waits up to the one-minute timing parameter for the AddStatusMsgs expectations.
                // The following line stores whatever Getupdatedmsgs() returns, whatever the wait
                // found.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.WPC));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return m_bRetFlag;
        }

        /// <summary>
        /// Validates Testcase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool m_bRetFlag = false;

            // Manual mode skips grading and leaves the test result unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                // Without a capture the whole test is marked INVALID with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    m_bRetFlag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Re-submits the overall result left on TestResultObject once the overload
                    // below has added its sub-tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return m_bRetFlag;
        }

        /// <summary>
        /// Validates Testcase
        /// </summary>
        /// <param name="qITest">QITestResult</param>
        /// <param name="qIvalidationhelper">QIvalidationhelper</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool m_bRetFlag = false;

            // An exception here is only logged. Sub-results already added remain, and later ones
            // are skipped.
            try
            {

                // Numbered 1 to 3. Timing and T-terminate appear only when an ext_proprietary
                // packet is found in the EPT phase.
                QITestResult m_EPT_if_test = new QITestResult("TD_8_4_4 : Verify EPT/if packet", 1);
                QITestResult m_EPT_t_terminate_test = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                QITestResult m_EPT_Timing_test = new QITestResult("TD_8_4_4 : Measure timing of EPT/if packet", 3);

                double prevsampletime = 0.00f;

                // Locates the FODVerification phase with ext_proprietary traffic. If it is absent,
                // only the if sub-test is reported, as INVALID.
                QIPhaseControl EPT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FODVerification, 0, 5, MsgType.ext_proprietary);

                if (EPT != null)
                {
                    // The phase must include an FSK_ACK before the EPT packet is checked;
                    // otherwise the if sub-test is INVALID.
                    QIMsg answertoctrlsignalpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(EPT, MsgType.FSK_ACK, 1);
                    if (answertoctrlsignalpacket != null)
                    {
                        QIMsg ExtProprietaryPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(EPT, MsgType.ext_proprietary, 0);
                        if (ExtProprietaryPacket != null)
                        {
                            QIMsgElement qIMsgElement_ExtProp = ObjComm.objhelper.GetQIdecodedElement(ExtProprietaryPacket.iMsgElements, MsgDecodedEnum.EPP_header);

                            // Index and start/stop times of the first EPT packet are attached
                            // before the verdict, so PASS and INVALID both carry them.
                            ModuleHelper.Map_TestResult_Index_Timing(m_EPT_if_test, ExtProprietaryPacket.GlobalPktIndex, ExtProprietaryPacket.dStartTime, ExtProprietaryPacket.dStopTime);

                            // PASS needs the decoded EPP header to equal EPP_header.EPT_if.
                            // Anything else gives INVALID.
                            if (qIMsgElement_ExtProp.ParamValue == (int)EPP_header.EPT_if)
                            {
                                m_EPT_if_test.UpdateTestResult(TestResult.PASS);
                                m_EPT_if_test.UpdateTestDesc("Tester sent EPT/if data packet at " + ModuleHelper.FormatTime(ExtProprietaryPacket.dStartTime, Units._time), -1);
                            }
                            else
                            {
                                m_EPT_if_test.UpdateTestResult(TestResult.INVALID);
                                m_EPT_if_test.UpdateTestDesc("Tester unable to send EPT/if data packet at " + ModuleHelper.FormatTime(ExtProprietaryPacket.dStartTime, Units._time), -1);
                            }
                            qITest.AddTest(m_EPT_if_test);

                            // Collects all ext_proprietary messages in the phase, and the last
                            // replaces the first as the reference for T-terminate.
                            List<QIMsg> EPTpackets3_consecutive = EPT.qIMsgs.FindAll(x => x.msgType == MsgType.ext_proprietary);
                            if (EPTpackets3_consecutive.Count > 0)
                                ExtProprietaryPacket = EPTpackets3_consecutive.Last();
                            else
                                ExtProprietaryPacket = null;

                            m_EPT_Timing_test.UpdateTestDesc("Tester sent " + EPTpackets3_consecutive.Count.ToString() + " consecutive EPT packets.", -1);
                            // The helper checks the run against the limits 5000.00 and 3000.00.
                            // Unlike the null sub-test, this result gets no packet index or timing
                            // mapped to it.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(m_EPT_Timing_test, EPTpackets3_consecutive, 5000.00, 3000.00);
                            qITest.AddTest(m_EPT_Timing_test);


                            // Finds the PhaseThree phase with ID07_Expected, searching relative to
                            // EPT.index. The ID07 message is fetched only when that phase exists.
                            QIPhaseControl curQIPhase_ID070007 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PhaseThree, EPT.index, 1, MsgType.ID07_Expected);
                            QIMsg ID07Expectedmsg = curQIPhase_ID070007 != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(curQIPhase_ID070007, MsgType.ID07_Actual, 1) : null;
                            if (ID07Expectedmsg != null)
                            {
                                // GetT_terminate sets T-terminate from ID07 and the last EPT
                                // packet. The check below can only downgrade it to INVALID.
                                ObjComm.objhelper.GetT_terminate(m_EPT_t_terminate_test, ID07Expectedmsg, ExtProprietaryPacket);
                                // Searches back from ID07's iMsgInd for the nearest earlier ID16
                                // communications message.
                                QIMsg prevmsgBackpowerAction = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ID16_Actual, MsgCategory.CommunicationsMessage, 0, ID07Expectedmsg.iMsgInd);

                                double timeid070007 = ID07Expectedmsg.dStartTime;
                                double? timeprevbackpower = prevmsgBackpowerAction?.dStartTime;

                                // If no ID16 message precedes ID07, diff is null and the test
                                // against 60 is false, so GetT_terminate's result stands. Example:
                                // ID07 at 70.0 and ID16 at 5.0 give 65.0, which is above 60, so
                                // the sub-test becomes INVALID.
                                double? diff = timeid070007 - timeprevbackpower;
                                double expected = 60.00;

                                if (diff > expected)
                                {
                                    m_EPT_t_terminate_test.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    m_EPT_t_terminate_test.UpdateTestResult(TestResult.INVALID);
                                    // Remaps the range from the ID07 start to the ID16 start.
                                    if (prevmsgBackpowerAction != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(m_EPT_t_terminate_test, ID07Expectedmsg.GlobalPktIndex, ID07Expectedmsg.dStartTime, prevmsgBackpowerAction.dStartTime);
                                }

                                qITest.AddTest(m_EPT_t_terminate_test);
                            }
                            else
                            {
                                // With no ID07 message, the station never cut power, so T-terminate
                                // is Invalid.
                                m_EPT_t_terminate_test.UpdateTestDesc("BSUT didn't removed power signal", -1);
                                m_EPT_t_terminate_test.UpdateTestResult(TestResult.INVALID);
                                qITest.AddTest(m_EPT_t_terminate_test);

                            }
                        }
                        else
                        {
                            // Reached when the phase has an FSK_ACK but no ext_proprietary packet,
                            // so only the if sub-test is reported.
                            m_EPT_if_test.UpdateTestResult(TestResult.INVALID);
                            m_EPT_if_test.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run", -1);
                            qITest.AddTest(m_EPT_if_test);
                        }
                    }
                    else
                    {
                        m_EPT_if_test.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run", -1);
                        m_EPT_if_test.UpdateTestResult(TestResult.INVALID);
                        qITest.AddTest(m_EPT_if_test);
                    }

                }
                else
                {
                    // Reached when no EPT phase exists in the capture.
                    m_EPT_if_test.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run", -1);
                    m_EPT_if_test.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(m_EPT_if_test);
                }


            }
            catch (Exception ex)
            {

                // Logs the test id and exception text at ERROR level. The method then returns
                // false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex?.ToString());
            }

            return m_bRetFlag;
        }

        /// <summary>
        /// Defines the two expectations that waitforvalidMsgs watches for, with the operator text
        /// for the seen and missing cases. The first is an FSK_ACK decoded with its signal
        /// frequency, the second the EPT/if ext_proprietary packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> expMessages3 = new List<StatusMessageElement>();

            StatusMessageElement expMesg15 = new StatusMessageElement(MsgType.FSK_ACK, false, 1, MsgDecodedEnum.FSKAckSignalFrequency);
            expMesg15.strReceivedExpData = "Tester establishes Communication with BSUT.";
            expMesg15.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            expMessages3.Add(expMesg15);

            StatusMessageElement expMesg14 = new StatusMessageElement(MsgType.ext_proprietary, false, 2);
            expMesg14.strReceivedExpData = "Tester sent EPT/if data packet.";
            expMesg14.strNotreceivedExpData = "Tester yet to send EPT/if, please adjust the coil!";
            expMessages3.Add(expMesg14);

            return new StatusMessage(expMessages3, 2);
        }
    }
}
