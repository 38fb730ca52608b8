/*
 * Runs one compliance case and then grades the capture it produced. When the case is selected, the
 * tester is started with the bytes that EnumDecodeV_1_3 returns for Illegal_SIG, the operator
 * places and then removes the device, and the captured messages are stored as a
 * QIvalidationhelper. ValidateTest grades only the first stored capture. It finds the
 * identification and configuration phase, checks that a signal strength packet follows the
 * identification packet, and reads that packet's decoded value. It then verifies the
 * identification packet and times termination from the signal strength packet to the removal
 * packet. ExecuteTestcase must run first, and every verdict is kept in TestResultObject.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that injects an illegal signal strength packet during configuration and measures
    /// how quickly the device terminates power.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_002 : iTestCase
    {

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, because both read TestId
        /// and TestResultObject from it without a null check and the backing field starts null.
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

        /// <summary>
        /// Every tester action and packet lookup in this class goes through this object, so a
        /// replacement set here takes effect on the next call.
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
        /// ExecuteTestcase appends one capture per selected run, and ValidateTest grades only the
        /// entry at index 0.
        /// </summary>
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


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// The comm object comes from GetTesterCommCfgObject(false) and the capture list starts
        /// empty, so grading before any run yields Error.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper> { };
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The test id is the key passed to both Start_Service and Stop_Service, and both run
            // even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> byData = new List<Byte>();
                // The empty list made above is replaced, so the payload is exactly the bytes
                // returned for Illegal_SIG, with nothing appended.
                byData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SIG);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.CPX, false, true, byData);
                // Placing the device, waiting 500 ms and removing it all happen before capture is
                // awaited, so the removal phase that T_terminate needs falls inside the captured
                // messages.
                ObjComm.Pol_UserInteractions(TestAction.Interact, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX);
                // The prompt from AddStatusMsgs asks the operator to adjust the coil until a
                // signal strength packet has been seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // bRet is never set here, so the method returns false; the outcome is held in
            // TestResultObject.
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;
            // Grading is skipped entirely in manual mode, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is re-applied from the object itself, so it reflects the
                    // subtests that the call above added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list, as left when the case was not selected or never executed, is
                    // graded Error with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }
            return bRet;
        }



        /// <summary>
        /// Grades one capture into up to three numbered subtests added to qITest: signal strength
        /// packet, identification packet and T_terminate. Any exception is logged and swallowed,
        /// keeping whatever subtests were already added, and the return value is false on every
        /// path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult s1 = new QITestResult("TD_8_2_6 : Verify Signal Strength packet", 1);
                QITestResult s2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult s3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                // The search starts at phase index 0, and if no such phase exists only s1 is
                // added, as Error.
                QIPhaseControl phase_idle = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1, (MsgType)0x7F13);

                if (phase_idle != null)
                {
                    // Only the first identification packet in the phase is taken; the packet right
                    // after it must be signal strength for the normal path.
                    QIMsg id_pkt_iter = phase_idle.qIMsgs.Find(x => x.msgType == MsgType.Identification);
                    // A null id_pkt_iter is passed straight on, so GetImmediateQImsg must cope
                    // with it.
                    QIMsg sstrengthpkt_iter = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, id_pkt_iter);
                    // If anything other than signal strength follows the identification packet,
                    // the device may already have stopped, so termination is graded from the whole
                    // capture instead.
                    if (sstrengthpkt_iter != null && sstrengthpkt_iter.msgType == MsgType.SignalStrength)
                    {
                        // The communications phase is searched from the configuration phase index
                        // onward, so an earlier phase is never matched.
                        QIPhaseControl ct_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.COMMUNICATIONS, phase_idle.index, 0, (MsgType)0x7f13);
                        if (ct_phase != null)
                        {
                            // Takes the signal strength packet from the communications phase. This
                            // same packet is graded by s1 and is also the start point for
                            // T_terminate.
                            QIMsg sstrengthpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ct_phase, MsgType.SignalStrength, 1);
                            if (sstrengthpkt != null)
                            {
                                // The element is used without a null check; if the decode lacks
                                // it, the exception is caught below and s1 is never added.
                                QIMsgElement ParameterVal_Element = ObjComm.objhelper.GetQIdecodedElement(sstrengthpkt.iMsgElements, MsgDecodedEnum.E_PWR_SS_Reserved_for_UFoD_Illegal);
                                // The packet's global index and its start and stop times are
                                // attached to s1 before either verdict is set.
                                ModuleHelper.Map_TestResult_Index_Timing(s1, sstrengthpkt.GlobalPktIndex, sstrengthpkt.dStartTime, sstrengthpkt.dStopTime);
                                // The illegal signal strength value is expected to decode as 226
                                // (0xE2); any other value is graded Error because the tester sent
                                // the wrong packet.
                                if (ParameterVal_Element.DecodedVal == 226)
                                {
                                    s1.UpdateTestResult(TestResult.PASS);
                                    // ToString("X") prints ParamValue in upper-case hex without
                                    // padding, so a value of 226 reads as 0xE2. The Error branch
                                    // below builds the same text.
                                    s1.UpdateTestDesc("Tester sent Signal Strength data packet with payload 0x" + ParameterVal_Element.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(sstrengthpkt.dStartTime));
                                    qITest.AddTest(s1);
                                }
                                else
                                {
                                    // An Error here does not stop grading, so s2 and s3 are still
                                    // evaluated below.
                                    s1.UpdateTestResult(TestResult.ERROR);
                                    s1.UpdateTestDesc("Tester sent Signal Strength data packet with payload 0x" + ParameterVal_Element.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(sstrengthpkt.dStartTime));
                                    qITest.AddTest(s1);
                                }

                                // The identification packet comes from the configuration phase,
                                // not from the communications phase.
                                QIMsg idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_idle, MsgType.Identification, 1);
                                ObjComm.objhelper.VerifyIdentificationPacket(s2, idpkt, 1);
                                qITest.AddTest(s2);

                                // Removal is searched after the communications phase index, so
                                // T_terminate is never negative.
                                QIPhaseControl phase_rmv = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.REMOVED, ct_phase.index, 1, (MsgType)0x7f13);

                                if (phase_rmv != null)
                                {
                                    // rmv_pkt is handed to GetT_terminate without a null check, so
                                    // a removal phase that has no removal packet is left to that
                                    // helper.
                                    QIMsg rmv_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_rmv, MsgType.RmvPower, 1);
                                    ObjComm.objhelper.GetT_terminate(s3, rmv_pkt, sstrengthpkt);
                                    qITest.AddTest(s3);
                                }
                                else
                                {
                                    // A missing removal phase is reported as termination taking
                                    // longer than the 28 ms limit.
                                    s3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    s3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(s3);
                                }
                            }
                            else
                            {
                                // When the phase exists but holds no signal strength packet, s1 is
                                // graded Error and s2 and s3 are not added.
                                s1.UpdateTestResult(TestResult.ERROR);
                                s1.UpdateTestDesc("Tester unable to send Signal Strength packet, Verify the setup and rerun");
                                qITest.AddTest(s1);
                            }
                        }
                        else
                        {
                            // Both fallbacks grade termination by signal strength length, covering
                            // a device that stops before the packet is fully logged.
                            ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(s1, qIvalidationhelper, MsgType.SignalStrength.GetMsgLengthfromEnum());
                            qITest.AddTest(s1);
                        }
                    }
                    else
                    {
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(s1, qIvalidationhelper, MsgType.SignalStrength.GetMsgLengthfromEnum());
                        qITest.AddTest(s1);
                    }
                }
                else
                {
                    // Without the configuration phase only s1 is reported, as Error, and s2 and s3
                    // are left out.
                    s1.UpdateTestResult(TestResult.ERROR);
                    s1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(s1);
                }
            }
            catch (Exception ex)
            {
                // The exception text is logged under the test id, and any subtests added before
                // the throw stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Output, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }


        /// <summary>
        /// Builds the single-element prompt used while waiting for capture, keyed on the signal
        /// strength message type. The two strings are what the operator sees before and after the
        /// packet arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _Elements = new List<StatusMessageElement> { };
            StatusMessageElement e1 = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.E_NONE);
            e1.strReceivedExpData = "Tester sent Signal strength data packet.";
            e1.strNotreceivedExpData = "Tester yet to send Signal strength data packet, please adjust the coil!";
            _Elements.Add(e1);
            return new StatusMessage(_Elements, 1);
        }
    }
}
