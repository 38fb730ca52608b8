/*
 * Runs one compliance case and then grades the capture it produced. When the case is selected, the
 * tester is started with the bytes returned for EPT_NULL, the operator places and removes the
 * device, and the captured messages are kept for grading. ValidateTest grades the first capture:
 * after finding the identification and configuration phase, it looks for a later demodulation
 * phase holding an end-power-transfer packet and checks that the packet's reason decodes to 0. It
 * then verifies the identification packet and times termination from the EPT packet to the removal
 * packet. If no such phase exists, termination is graded from the whole capture instead.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that injects an end-power packet with reason zero (null) during configuration and
    /// measures how quickly the device terminates power.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_003 : iTestCase
    {

        /// <summary>
        /// Every method below reads TestId and TestResultObject from this property without a null
        /// check, so it must be assigned before ExecuteTestcase or ValidateTest.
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
        /// Every tester call and packet lookup goes through this object, and a replacement set here
        /// applies from the next call on.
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
        /// Grows by one entry per selected run, and only element 0 is graded.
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
        /// The capture list starts empty, so calling ValidateTest before ExecuteTestcase grades the
        /// case Error.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper> { };
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The service is started and stopped around the run even when the case is not
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> byData = new List<Byte>();
                // The payload is solely the bytes returned for EPT_NULL, and the empty list
                // created first is discarded.
                byData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.CPX, false, true, byData);
                // The device is placed, given 500 ms, then removed, and both actions come before
                // waitforvalidMsgs, so the removal is inside the capture.
                ObjComm.Pol_UserInteractions(TestAction.Interact, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX);
                // The prompt from AddStatusMsgs keeps asking the operator to adjust the coil until
                // an end-power-transfer packet is seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // A repeat run appends another capture, which ValidateTest never reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always returns false, because the verdict is carried by TestResultObject.
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall verdict is re-applied from the result object after the subtests
                    // have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list means nothing was recorded, so the whole case is
                    // graded Error.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }
            return bRet;
        }



        /// <summary>
        /// Grades one capture into up to three numbered subtests: EPT packet, identification packet
        /// and T_terminate. Exceptions are logged and swallowed, and false is returned on every
        /// path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult s1 = new QITestResult("TD_8_2_6 : Verify EPT packet", 1);
                QITestResult s2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult s3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                // The search starts at phase index 0, and without this phase only s1 is reported,
                // as Error.
                QIPhaseControl phase_idle = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1, (MsgType)0x7F13);

                if (phase_idle != null)
                {
                    // The demodulation phase holding the EPT packet is searched from the
                    // configuration phase index onward.
                    QIPhaseControl ept_error_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DEMODULATION, phase_idle.index, 1, MsgType.EndPowerTransfer);

                    if (ept_error_phase != null)
                    {
                        // The EPT packet found here is graded by s1 and also marks the start of
                        // T_terminate.
                        QIMsg EPTpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ept_error_phase, MsgType.EndPowerTransfer, 1);
                        if (EPTpkt != null)
                        {
                            // The reason element is not null-checked; a missing element throws,
                            // and the catch leaves only the earlier subtests recorded.
                            QIMsgElement EPT_Element = ObjComm.objhelper.GetQIdecodedElement(EPTpkt.iMsgElements, MsgDecodedEnum.E_PWR_EPT_Reason);
                            // The packet's index and timing are attached to s1 whichever verdict
                            // follows.
                            ModuleHelper.Map_TestResult_Index_Timing(s1, EPTpkt.GlobalPktIndex, EPTpkt.dStartTime, EPTpkt.dStopTime);
                            // Reason 0 is the null reason this case injects; any other value means
                            // the tester sent the wrong packet, graded Error.
                            if (EPT_Element.DecodedVal == 0)
                            {
                                s1.UpdateTestResult(TestResult.PASS);
                                s1.UpdateTestDesc("Tester sent EPT/null data packet at " + ModuleHelper.FormatTime(EPTpkt.dStartTime));
                                qITest.AddTest(s1);
                            }
                            else
                            {
                                // The text says the tester could not send a null EPT packet, even
                                // though an EPT packet with some other reason was captured.
                                s1.UpdateTestResult(TestResult.ERROR);
                                s1.UpdateTestDesc("Tester unable to send EPT/null data packet at " + ModuleHelper.FormatTime(EPTpkt.dStartTime));
                                qITest.AddTest(s1);
                            }
                            // s2 is graded even when s1 got Error, so the identification check
                            // never depends on the EPT reason.
                            QIMsg idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_idle, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(s2, idpkt, 1);
                            qITest.AddTest(s2);

                            // Removal must come after the EPT phase index for T_terminate to be
                            // measured from the EPT packet.
                            QIPhaseControl phase_rmv = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.REMOVED, ept_error_phase.index, 1, (MsgType)0x7f13);

                            if (phase_rmv != null)
                            {
                                // rmv_pkt goes to GetT_terminate unchecked, so a removal phase
                                // without a removal packet is left to that helper.
                                QIMsg rmv_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_rmv, MsgType.RmvPower, 1);
                                ObjComm.objhelper.GetT_terminate(s3, rmv_pkt, EPTpkt);
                                qITest.AddTest(s3);
                            }
                            else
                            {
                                // A missing removal phase is reported as termination taking longer
                                // than the 28 ms limit.
                                s3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                s3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(s3);
                            }
                        }
                        else
                        {
                            // The phase exists but holds no EPT packet, so s1 is graded Error and
                            // s2 and s3 are not added.
                            s1.UpdateTestResult(TestResult.ERROR);
                            s1.UpdateTestDesc("Tester unable to send EPT packet, Verify the setup and rerun");
                            qITest.AddTest(s1);
                        }
                    }
                    else
                    {
                        // With no EPT phase, termination is graded against the EPT message length
                        // from the whole capture.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(s1, qIvalidationhelper, MsgType.EndPowerTransfer.GetMsgLengthfromEnum());
                        qITest.AddTest(s1);
                    }
                }
                else
                {
                    // Without the configuration phase only s1 is reported, as Error.
                    s1.UpdateTestResult(TestResult.ERROR);
                    s1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(s1);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id, and any subtests added before it stay
                // in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Output, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Builds a one-element prompt keyed on the end-power-transfer message type, with the
        /// operator texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _Elements = new List<StatusMessageElement> { };
            StatusMessageElement e1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.E_NONE);
            e1.strReceivedExpData = "Tester sent EPT/null data packet.";
            e1.strNotreceivedExpData = "Tester yet to send EPT/null data packet, please adjust the coil!";
            _Elements.Add(e1);
            return new StatusMessage(_Elements, 1);
        }
    }
}
