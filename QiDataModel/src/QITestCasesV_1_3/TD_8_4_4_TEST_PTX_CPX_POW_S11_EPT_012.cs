/*
 * Has a tester send an end-power-transfer packet whose payload is 13, apply and then remove a
 * load, wait for the messages that follow and grade them. ExecuteTestcase stores each capture in
 * qIvalidationhelpers, and ValidateTest reads the first stored capture, so the instance that ran
 * the case must be the one validated, and after it ran. The grading writes up to three sub-results
 * into the case's result object: whether the EPT payload is 13, how the repeated EPTs are spaced,
 * and whether the transmitter terminated within 60 seconds of the last configuration packet before
 * termination. AddStatusMsgs provides the two progress entries shown during the wait.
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
    /// Same flow as the restart case, except that the EPT payload is 13; the validation compares
    /// against that value.
    /// </summary>
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_012 : iTestCase
    {
        /// <summary>
        /// Obtained in the constructor; every method here drives the tester, reads timing
        /// parameters and reaches the packet helpers through this one object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gains one capture per selected run of ExecuteTestcase; when it is still empty,
        /// ValidateTest fails the whole case.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Null until assigned; ExecuteTestcase and ValidateTest both read TestId and
        /// TestResultObject from it, so it has to be set first.
        /// </summary>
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
        /// <summary>
        /// Assigning a different list here changes which capture ValidateTest grades, and an empty
        /// one makes it report a capture failure.
        /// </summary>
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
        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Always returns false; the outcome is carried in the test result objects.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // Start_Service comes first and Stop_Service is reached on both the selected and
            // unselected paths, so as long as nothing throws, every start is matched by a stop.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            // An unselected case queues nothing and stores no capture, so ValidateTest later takes
            // its capture-failure branch.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> sendPackets = new List<QiPacket>();
                // The payload byte set below must stay equal to the value 13 checked in
                // ValidateTest.
                QiPacket EPT_nfc = new QiPacket(Convert.ToDouble(5), Convert.ToByte(0), Convert.ToByte(2), Convert.ToByte(0), false, false);
                EPT_nfc.payload = new List<byte>() { Convert.ToByte(13) };
                EPT_nfc.PreambleCount = 0;
                sendPackets.Add(EPT_nfc);
                // Leftovers from an earlier case are cleared so only this case's packet is looped.
                ObjComm.objTester.ClearPrevTestCase();
                // The packet is queued before the test case starts, so it is ready when
                // communication begins.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues._0, sendPackets);
                // Communication starts only after the packet is queued, with the CPX capability,
                // WPC coil type and the given section identifier.
                ObjComm.StartTestCase_V_1_3((int)PowerLevelCapabilities.CPX, CoilType.WPC, SectionID.PTX_SS_8_4_4_4, false, false);
                // Load on, 500 ms wait, load off, in that order, all before the wait for status
                // messages begins.
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad_BPP, CoilType.WPC);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_BPP, CoilType.WPC);
                // The capture is stored after the one-minute wait even if the expected status
                // messages never arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return functionReturnValue;
        }
        /// <summary>
        /// Always returns false, because the inner ValidateTest never returns true; in manual mode
        /// the result object is not touched at all.
        /// </summary>
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured set is evaluated.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The current TestResult is passed back to UpdateTestResult after the
                    // sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture at all, the case fails as a whole and asks for a re-run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Adds the packet, timing and T-terminate sub-results to qITest in that order when an EPT
        /// is found, otherwise only a failed packet sub-result; every path returns false, and
        /// sub-results added before an exception are kept.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            // Created before any lookup so that each failure branch can record against qitest_nfc;
            // the timing and T-terminate results are only added once an EPT has been found.
            QITestResult qitest_nfc = null, qitestT_terminate = null, qitestTiming = null;
            double iIndex = 0;
            QIPhaseControl objphase51 = null;
            QIMsg eptnfc = null, nxtmsg = null;
            QIMsgElement payload = null;
            List<QIMsg> msgList = null;
            QIPhaseControl objphase52 = null;
            QIMsg t_term = null, rmpackt = null;
            try
            {
                qitest_nfc = new QITestResult("TD_8_4_4 : Verify EPT/nfc packet", 1);
                qitestT_terminate = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                qitestTiming = new QITestResult("TD_8_4_4 : Measure timing of EPT/nfc packet", 3);

                iIndex = 0;

                // Requires a CFG phase that contains an EPT; if it is missing, only a failed
                // packet sub-result is added.
                objphase51 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG, 0, 5, MsgType.EndPowerTransfer);
                if (objphase51 != null)
                {
                    // The SSP only decides whether the EPT is examined; nxtmsg is overwritten with
                    // the last EPT before it is used.
                    nxtmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase51, MsgType.SSP, 1);
                    if (nxtmsg != null)
                    {
                        eptnfc = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase51, MsgType.EndPowerTransfer, 0);
                        if (eptnfc != null)
                        {
                            // If the element is missing, a null ParamValue access throws, and the
                            // catch logs it and skips the later sub-results.
                            payload = ObjComm.objhelper.GetQIdecodedElement(eptnfc.iMsgElements, MsgDecodedEnum.Byte_1);
                            // Position and timing are attached before the comparison, so the
                            // sub-result carries them whether it passes or fails.
                            ModuleHelper.Map_TestResult_Index_Timing(qitest_nfc, eptnfc.GlobalPktIndex, eptnfc.dStartTime, eptnfc.dStopTime);
                            // Compares with 13, the payload byte queued in ExecuteTestcase.
                            if (payload.ParamValue == 13)
                            {
                                qitest_nfc.UpdateTestResult(TestResult.PASS);
                                qitest_nfc.UpdateTestDesc("Tester sent EPT/nfc data packet at " + ModuleHelper.FormatTime(eptnfc.dStartTime, Units.MS));
                            }
                            else
                            {
                                qitest_nfc.UpdateTestResult(TestResult.FAIL);
                                qitest_nfc.UpdateTestDesc("Tester unable to send EPT/nfc data packet at " + ModuleHelper.FormatTime(eptnfc.dStartTime, Units.MS));
                            }
                            qITest.AddTest(qitest_nfc);
                            // The last EPT in the phase, not the SSP found earlier, is used as the
                            // reference for T-terminate.
                            msgList = objphase51.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);
                            if (msgList.Count > 0)
                                nxtmsg = msgList.Last();
                            else nxtmsg = null;
                            // Set before the timing helper gets qitestTiming; three EPTs, for
                            // example, give "Tester sent 3 consecutive EPT packets."
                            qitestTiming.UpdateTestDesc("Tester sent " + msgList.Count.ToString() + " consecutive EPT packets.");
                            // The collected EPTs and the numbers 5000 and 3000 are handed to the
                            // helper as they stand, together with qitestTiming.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qitestTiming, msgList, 5000, 3000);
                            qITest.AddTest(qitestTiming);
                            // The T_Term phase is searched for from the CFG phase's index onward.
                            objphase52 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.T_Term, objphase51.index, 1, MsgType.MPP);
                            if (objphase52 != null)
                            {
                                // A missing T_Terminate packet leaves t_term null; the read of
                                // t_term.iMsgInd then throws, the catch logs it, and the
                                // T-terminate sub-result is not added.
                                t_term = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase52, MsgType.T_Terminate, 1);
                                ObjComm.objhelper.GetT_terminate(qitestT_terminate, t_term, nxtmsg);
                                // Searches the whole capture, not just the termination phase, for
                                // the Configuration packet before the termination's message index.
                                rmpackt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.NONE, 0, t_term.iMsgInd);
                                double cmsgtime = t_term.dStartTime;
                                double? pmsgtime = rmpackt?.dStartTime;
                                // Null when no earlier CFG exists, which makes the 60-second
                                // comparison false.
                                double? timediff = cmsgtime - pmsgtime;
                                // In seconds: a CFG at 2 s with termination at 61 s gives 59,
                                // which is within the limit.
                                double Toffsec = 60;// 60 sec
                                // A gap of 60 s or less leaves the result that GetT_terminate set;
                                // only a gap above 60 s replaces it with a failure.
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
                                // Without a termination phase after the CFG phase, power removal
                                // was never seen, so T-terminate fails.
                                qitestT_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qitestT_terminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qitestT_terminate);
                            }
                        }
                        else
                        {
                            // This and the next two failure branches add only the packet
                            // sub-result, leaving out timing and T-terminate when the EPT, the SSP
                            // or the CFG phase is not found.
                            qitest_nfc.UpdateTestResult(TestResult.FAIL);
                            qitest_nfc.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                            qITest.AddTest(qitest_nfc);
                        }
                    }
                    else
                    {
                        qitest_nfc.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run");
                        qitest_nfc.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qitest_nfc);
                    }
                }
                else
                {
                    qitest_nfc.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");
                    qitest_nfc.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qitest_nfc);
                }
            }
            catch (Exception ex)
            {
                // The logged text has the test id and the whole exception; the method still
                // returns false afterwards.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Status entries for communication established and for the EPT being sent; 2 is the entry
        /// count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Each entry couples a message type with one text for when it has been received and
            // one for while it is still awaited.
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();

            StatusMessageElement comm_Est_StatusList = new StatusMessageElement(MsgType.Comm_Established, false, 1);
            comm_Est_StatusList.strReceivedExpData = "Tester establishes Communication with BSUT.";
            comm_Est_StatusList.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Msgs.Add(comm_Est_StatusList);

            StatusMessageElement EPT__StatusList = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            EPT__StatusList.strReceivedExpData = "Tester sent EPT/nfc data packet.";
            EPT__StatusList.strNotreceivedExpData = "Tester yet to send EPT/nfc, please adjust the coil!";
            Msgs.Add(EPT__StatusList);

            // The 2 here equals the number of entries placed in Msgs.
            return new StatusMessage(Msgs, 2);

        }
    }
}
