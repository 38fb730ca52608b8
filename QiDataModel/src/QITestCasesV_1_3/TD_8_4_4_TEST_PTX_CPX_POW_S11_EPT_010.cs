/*
 * Runs a Qi compliance test case in which the tester sends an End Power Transfer packet carrying
 * payload 11 while the user applies and then removes a load, and afterwards grades what was
 * captured. ExecuteTestcase starts the service, queues the packet, drives the user prompts, waits
 * for the expected status messages and appends the captured messages to the shared
 * qIvalidationhelpers list. ValidateTest reads only the first entry of that list, so it depends on
 * ExecuteTestcase having run first. It then records three sub-results: the EPT payload, the timing
 * between consecutive EPT packets, and whether power was removed (T-terminate) within 60 seconds
 * of the preceding Configuration packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The outcome is not carried by the bool return values, which stay false in every path; it is
    /// written into testCase.TestResultObject and its sub-tests.
    /// </summary>
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_010: iTestCase
    {
        /// <summary>
        /// The constructor fills this with GetTesterCommCfgObject(false), and every tester call in
        /// this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per run and ValidateTest reads index 0, so later
        /// entries are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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
            set
            {
                _qivalidation = value;
            }
            get
            {
                return _qivalidation;
            }
        }
        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // Start_Service runs even when the case is not selected, which keeps it paired with
            // the Stop_Service call at the end.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> sendPackets = new List<QiPacket>();
                QiPacket EPT_rst = new QiPacket(Convert.ToDouble(5), Convert.ToByte(0), Convert.ToByte(2), Convert.ToByte(0), false, false);
                // The single payload byte 11 is the value ValidateTest later expects to find in
                // Byte_1 of the captured EPT packet.
                EPT_rst.payload = new List<byte>() { Convert.ToByte(11) };
                EPT_rst.PreambleCount = 0;
                sendPackets.Add(EPT_rst);
                // Clearing the previous test case before queuing keeps packets left over from an
                // earlier run from being sent again.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues._0, sendPackets);
                ObjComm.StartTestCase_V_1_3((int)PowerLevelCapabilities.CPX, CoilType.WPC, SectionID.PTX_SS_8_4_4_4, false, false);
                // The load is applied, held for the 500 passed to WaitFor, and then removed, so
                // the capture covers both transitions.
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad_BPP, CoilType.WPC);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_BPP, CoilType.WPC);
                // Waits up to the one-minute timing parameter for the status items built by
                // AddStatusMsgs, and only then copies the captured messages into a new validation
                // helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return functionReturnValue;
        }
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            // In manual mode nothing is graded here, and the method returns false without touching
            // the result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means no capture was stored, so the whole case is
                    // failed with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Each check depends on the one before it: a CFG phase ending in EPT, then an SSP packet
        /// in that phase, then the EPT packet itself. The first check that finds nothing records
        /// the EPT sub-result as FAIL and stops.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            QITestResult qitest_rst = null, qitestT_terminate = null, qitestTiming = null;
            double iIndex = 0;
            QIPhaseControl objphase51 = null;
            QIMsg eptrst = null, nxtmsg = null;
            QIMsgElement payload = null;
            List<QIMsg> msgList = null;
            QIPhaseControl objphase52 = null;
            QIMsg t_term = null, rmpackt = null;
            try
            {
                // The second argument numbers the sub-results 1 to 3 under the parent result.
                qitest_rst = new QITestResult("TD_8_4_4 : Verify EPT/rst packet", 1);
                qitestT_terminate = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                qitestTiming = new QITestResult("TD_8_4_4 : Measure timing of EPT/rst packet", 3);

                iIndex = 0;

                objphase51 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG, 0, 5, MsgType.EndPowerTransfer);
                if (objphase51 != null)
                {
                    nxtmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase51, MsgType.SSP, 1);
                    if (nxtmsg != null)
                    {
                        eptrst = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase51, MsgType.EndPowerTransfer, 0);
                        if (eptrst != null)
                        {
                            payload = ObjComm.objhelper.GetQIdecodedElement(eptrst.iMsgElements, MsgDecodedEnum.Byte_1);
                            ModuleHelper.Map_TestResult_Index_Timing(qitest_rst, eptrst.GlobalPktIndex, eptrst.dStartTime, eptrst.dStopTime);
                            // A PASS needs the captured byte to equal the 11 sent in
                            // ExecuteTestcase; any other value gives FAIL with the packet start
                            // time.
                            if (payload.ParamValue == 11)
                            {
                                qitest_rst.UpdateTestResult(TestResult.PASS);
                                qitest_rst.UpdateTestDesc("Tester sent EPT/rst data packet at " + ModuleHelper.FormatTime(eptrst.dStartTime, Units.MS));
                            }
                            else
                            {
                                qitest_rst.UpdateTestResult(TestResult.FAIL);
                                qitest_rst.UpdateTestDesc("Tester usent EPT/rst data packet at " + ModuleHelper.FormatTime(eptrst.dStartTime, Units.MS));
                            }
                            qITest.AddTest(qitest_rst);
                            // The last EPT packet in the phase becomes the reference point for the
                            // T-terminate check below, and the full list feeds the timing check.
                            msgList = objphase51.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);
                            if (msgList.Count > 0)
                                nxtmsg = msgList.Last();
                            else nxtmsg = null;
                            qitestTiming.UpdateTestDesc("Tester sent " + msgList.Count.ToString() + " consecutive EPT packets.");
                            // Consecutive EPT packets are checked against the limits 5000 and
                            // 3000, as ValidateConsecutivePacketTiming applies them.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qitestTiming, msgList, 5000, 3000);
                            qITest.AddTest(qitestTiming);
                            // The T_Term phase is searched from objphase51.index onward. If none
                            // is found, power was not removed and T-terminate fails.
                            objphase52 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.T_Term, objphase51.index, 1, MsgType.MPP);
                            if (objphase52 != null)
                            {
                                t_term = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase52, MsgType.T_Terminate, 1);
                                ObjComm.objhelper.GetT_terminate(qitestT_terminate, t_term, nxtmsg);
                                // Finds the last Configuration message before the T_Terminate
                                // packet, scanning the full message list up to t_term.iMsgInd.
                                rmpackt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.NONE, 0, t_term.iMsgInd);
                                double cmsgtime = t_term.dStartTime;
                                double? pmsgtime = rmpackt?.dStartTime;
                                // If no Configuration message was found, timediff is null and the
                                // comparison below is false. That leaves the T-terminate result as
                                // GetT_terminate set it.
                                double? timediff = cmsgtime - pmsgtime;
                                double Toffsec = 60;// 60 sec
                                // Example: a Configuration packet at 10 s and a T_Terminate at 75
                                // s give 65, which is over 60 and marks FAIL. A T_Terminate at 65
                                // s gives 55 and adds no failure here.
                                if (timediff > Toffsec && timediff != null)
                                {
                                    qitestT_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qitestT_terminate.UpdateTestResult(TestResult.FAIL);
                                    if (rmpackt != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(qitestT_terminate, t_term.GlobalPktIndex, t_term.dStartTime, rmpackt.dStartTime);
                                }
                                qITest.AddTest(qitestT_terminate);
                            }
                            else
                            {
                                qitestT_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qitestT_terminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qitestT_terminate);
                            }
                        }
                        else
                        {
                            qitest_rst.UpdateTestResult(TestResult.FAIL);
                            qitest_rst.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                            qITest.AddTest(qitest_rst);
                        }
                    }
                    else
                    {
                        qitest_rst.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run");
                        qitest_rst.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qitest_rst);
                    }
                }
                else
                {
                    qitest_rst.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                    qitest_rst.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qitest_rst);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id. Sub-results added before the throw
                // stay on qITest, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Builds the two status items that waitforvalidMsgs watches for, communication established
        /// (order 1) and EPT sent (order 2). Each item has text for when it is received and for
        /// when it is still awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();

            StatusMessageElement comm_Est_StatusList = new StatusMessageElement(MsgType.Comm_Established, false, 1);
            comm_Est_StatusList.strReceivedExpData = "Tester establishes Communication with BSUT.";
            comm_Est_StatusList.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Msgs.Add(comm_Est_StatusList);

            StatusMessageElement EPT__StatusList = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            EPT__StatusList.strReceivedExpData = "Tester sent EPT/rst data packet.";
            EPT__StatusList.strNotreceivedExpData = "Tester yet to send EPT/rst, please adjust the coil!";
            Msgs.Add(EPT__StatusList);

            // The count 2 passed here matches the two elements added above.
            return new StatusMessage(Msgs, 2);

        }
    }
}
