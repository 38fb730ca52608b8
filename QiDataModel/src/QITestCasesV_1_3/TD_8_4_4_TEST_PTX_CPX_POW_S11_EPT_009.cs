/*
 * Runs and judges one test case in which the tester loops a single packet with a payload byte of
 * 0x0A. The captured traffic is then checked for that byte as the decoded EPT reason, for the
 * spacing of repeated EPT packets, and for when power was removed, marked by a
 * capabilities-response packet in a following PT_COL phase. ExecuteTestcase has to run first. It
 * drives start, pause and play, waits using AddStatusMsgs for progress text, and stores the
 * captured messages as a QIvalidationhelper. ValidateTest reads the first stored helper and
 * records up to three subtests on the test's result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_009 : iTestCase
    {
        /// <summary>
        /// Tester configuration set in the constructor; both the capture and the validation steps
        /// call the tester and helper through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// The caller must assign this before ExecuteTestcase or ValidateTest, because both read
        /// TestId and TestResultObject from it directly.
        /// </summary>
        private TestCaseDetails testObj = null;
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

        /// <summary>
        /// Each selected run appends a helper, yet validation looks only at index 0, so later
        /// helpers are not judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iTestCase members
        /// <summary>
        /// Start_Service and Stop_Service bracket the run in every case; packets are sent and
        /// messages captured only for a selected test.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool testResult = false;

            //start service
            m_ObjComm.Start_Service(testCase.TestId);

            // When the test is not selected, the helper list stays empty and ValidateTest later
            // reports a capture failure outside manual mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> lstNumPackets = new List<QiPacket>();
                // The payload byte 0x0A is the value ValidateTest requires in the decoded
                // EPT_Reason element, so the two must be kept equal.
                QiPacket packet = new QiPacket(5, 0x00, 0x02, 0x00);
                packet.payload = new List<byte>() { 0x0A };
                packet.PreambleCount = 0;
                lstNumPackets.Add(packet);
                // Clears any earlier test case on the tester before the new single-packet list is
                // looped.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Static, lstNumPackets);
                //start TestCase
                ObjComm.StartTestCase_V_1_3(51,
                coilType: CoilType.PRIMARY, SectionID.All_Test_Cases);

                //POL will send the user message to place the power rx on primary coil
                ObjComm.Pol_UserInteractions(TestAction.Pause, CoilType.PRIMARY);

                // Placed between the pause and play interactions; message capture only starts
                // after play.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Play, CoilType.PRIMARY);

                //Wait for 1mts to update changes.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,
                    ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //populate QIMessages depending on coiltype
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            //stop service
            m_ObjComm.Stop_Service(testCase.TestId);

            // testResult is not changed anywhere, so the method returns false; the outcome is
            // written by ValidateTest.
            return testResult;
        }

        /// <summary>
        /// In manual mode this does no checking, leaves the result object untouched and returns
        /// false.
        /// </summary>
        public bool ValidateTest()
        {
            bool res = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates the first captured helper only.
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-submits the result the subtests left on TestResultObject through
                    // UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no helper captured there is nothing to judge, so the overall result is
                    // set to FAIL with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return res;
        }

        /// <summary>
        /// Steps through the PMC_0 phase, its configuration packet, the first EPT packet, the
        /// spacing of all EPT packets, and then the later PT_COL phase and power-removal timing.
        /// res is never made true, so callers get false on every path and must read the subtests
        /// added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool res = false;
            try
            {
                // The three subtests are numbered 1 to 3 and added in the order 1, 3, 2; failures
                // before the EPT packet is found add only subtest 1.
                QITestResult subtest_EptData = new QITestResult("TD_8_4_4 : Verify EPT/an packet", 1);
                QITestResult subtest_Ptterminate = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                QITestResult subtest_Ept_timing = new QITestResult("TD_8_4_4 : Measure timing of EPT/an packet", 3);
                double prtTime = 0;

                QIPhaseControl m_powerProfile = null;
                QIMsg qiMsg = null;

                //Get Expected Pmc-0 Phase profile
                m_powerProfile = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.PT_PMC_0, 0, 5, MsgType.EndPowerTransfer);
                // If no PMC_0 phase with EndPowerTransfer traffic exists, only a failed EPT
                // subtest is recorded.
                if (m_powerProfile != null)
                {
                    //get expected PTx configuration
                    qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(m_powerProfile, MsgType.Configuration, 1);
                    // The configuration packet must exist, though nothing in it is inspected.
                    if (qiMsg != null)
                    {
                        //Get expected EPT data packet
                        var ptTermqiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(m_powerProfile, MsgType.EndPowerTransfer, 0);
                        if (ptTermqiMsg != null)
                        {
                            //Verify EPT
                            var iMsgElement = ObjComm.objhelper.GetQIdecodedElement(ptTermqiMsg.iMsgElements, MsgDecodedEnum.EPT_Reason);

                            // Timing and index are attached ahead of the verdict, so they appear
                            // on both outcomes.
                            ModuleHelper.Map_TestResult_Index_Timing(subtest_EptData, ptTermqiMsg.GlobalPktIndex,
                                ptTermqiMsg.dStartTime, ptTermqiMsg.dStopTime);

                            // A decoded reason of 0x0A passes; any other value, for example 0x08,
                            // fails. The description includes the packet start time in
                            // microseconds.
                            if (iMsgElement.ParamValue == 0x0A)
                            {
                                subtest_EptData.UpdateTestResult(TestResult.PASS);
                                subtest_EptData.UpdateTestDesc("Tester sent EPT/an data packet at " +
                                    ModuleHelper.FormatTime(ptTermqiMsg.dStartTime, Units.Microseconds));
                            }
                            else
                            {
                                subtest_EptData.UpdateTestResult(TestResult.FAIL);
                                subtest_EptData.UpdateTestDesc("Tester unable to send EPT/an data packet at " +
                                    ModuleHelper.FormatTime(ptTermqiMsg.dStartTime, Units.Microseconds));
                            }
                            qITest.AddTest(subtest_EptData);

                            #region Verify Consecutive EPT packet timing.

                            //get total EPT packets occurance in a pmc_0 phase
                            List<QIMsg> eptPackets = m_powerProfile.qIMsgs.FindAll((x) => x.msgType.Equals(MsgType.EndPowerTransfer));

                            // The reference packet for T-terminate switches to the last EPT packet
                            // in the phase; with four EPT packets the fourth one is used.
                            if (eptPackets.Count > 0)
                                ptTermqiMsg = eptPackets.Last();
                            else
                                ptTermqiMsg = null;

                            //verify timing bw 2packets
                            subtest_Ept_timing.UpdateTestDesc("Tester sent " + eptPackets.Count.ToString() + " consecutive EPT packets.");
                            // All EPT packets and the limits 5000 and 3000 are handed to the
                            // helper unchanged, after the packet count has been written into the
                            // description.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(subtest_Ept_timing, eptPackets, 5000, 3000);
                            qITest.AddTest(subtest_Ept_timing);
                            #endregion

                            //expect pt-col as soon as EPT/an is sent
                            var expectedColQImsg = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                Phase_Type.PT_COL, m_powerProfile.index, 1, MsgType.MinCheck);
                            if (expectedColQImsg != null)
                            {
                                var rxRemovediMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedColQImsg, MsgType.PropSCS_CapabilitiesResponse, 1);
                                if (rxRemovediMsg == null)
                                {
                                    // Unlike the missing-phase branch below, this text names the
                                    // missing capabilities-response packet. The return skips the
                                    // T-terminate helper and the ORP timing check.
                                    subtest_Ptterminate.UpdateTestDesc("Could not capture capabilities response packet after power removal, verify setup and re-run");
                                    subtest_Ptterminate.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(subtest_Ptterminate);
                                    return res;
                                }

                                //Validate pt-termiantion,if it is defann then it fails
                                ObjComm.objhelper.GetT_terminate(subtest_Ptterminate, rxRemovediMsg, ptTermqiMsg);

                                //Get End Power Transfer Send Time
                                var prevOrpImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ORP, MsgCategory.MT_AC_LEGACY, 0, rxRemovediMsg.iMsgInd);

                                // The start time of the capabilities-response packet is treated as
                                // the moment power removal is observed.
                                prtTime = rxRemovediMsg.dStartTime;
                                double tTime = 60; //T-TERMINATE

                                // With no earlier ORP message the result is null rather than an
                                // exception; with ORP at 20 and the response at 90, diffTime is
                                // 70.
                                double? diffTime = prtTime - prevOrpImsg?.dStartTime;

                                // A null diffTime makes this false, so a missing ORP cannot fail
                                // here; 70 exceeds 60 and fails, while exactly 60 does not.
                                if (diffTime > tTime)
                                {
                                    subtest_Ptterminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    subtest_Ptterminate.UpdateTestResult(TestResult.FAIL);
                                    //Map start&stop time & index for total timing calculations
                                    if (prevOrpImsg != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(subtest_Ptterminate, rxRemovediMsg.GlobalPktIndex,
                                        rxRemovediMsg.dStartTime, prevOrpImsg.dStartTime);
                                }
                                // When the limit is met, the subtest keeps the result set by
                                // GetT_terminate.
                                qITest.AddTest(subtest_Ptterminate);
                            }
                            else
                            {
                                subtest_Ptterminate.UpdateTestDesc("BSUT didn't removed power signal");
                                subtest_Ptterminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(subtest_Ptterminate);
                            }
                        }
                        else
                        {
                            subtest_EptData.UpdateTestResult(TestResult.FAIL);
                            subtest_EptData.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                            qITest.AddTest(subtest_EptData);
                        }
                    }
                    else
                    {
                        subtest_EptData.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run");
                        subtest_EptData.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(subtest_EptData);
                    }
                }
                else
                {
                    subtest_EptData.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                    subtest_EptData.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(subtest_EptData);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and suppressed; subtests added before
                // the throw remain, later ones are not added.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return res;
        }

        /// <summary>
        /// Produces the progress texts used during the message wait: the configuration entry first,
        /// then the EPT entry, each with a received text and a still-waiting text.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var lstStatusMsgs = new List<StatusMessageElement>();

            StatusMessageElement progressStatus = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.SRR_Reason);
            progressStatus.strReceivedExpData = "Tester establishes Communication with BSUT.";
            progressStatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMsgs.Add(progressStatus);
            StatusMessageElement progressStatus1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2, MsgDecodedEnum.SRR_Reason);
            progressStatus1.strReceivedExpData = "Tester sent EPT/an data packet.";
            progressStatus1.strNotreceivedExpData = "Tester yet to send EPT/an, please adjust the coil!";
            lstStatusMsgs.Add(progressStatus1);

            //return msgs
            return new StatusMessage(lstStatusMsgs, 2);
        }
        #endregion
    }
}
