/*
 * Runs and grades a test case that checks how the device under test answers repeated NEGO and
 * SRQ/rpr packet sequences. ExecuteTestcase starts the service and, when the case is selected,
 * drives the tester, waits for the packets listed by AddStatusMsgs and stores the captured
 * messages as a helper. ValidateTest then grades the first stored helper by grouping its messages
 * with GetAttachToShutdownGroups and GetRenegotiateSequence. In that grading, a response of any
 * ACK kind to an SRQ/rpr marks the check FAIL and any other response marks it PASS. Execution must
 * come first, because validation reads the helper list it fills.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both dereference it.
    /// </summary>
    internal class TD_8_4_47_TEST_PTX_CPX_RNG_S08_RPR_001 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        public TD_8_4_47_TEST_PTX_CPX_RNG_S08_RPR_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service run on every call, selected or not, and only the tester
        /// steps depend on selection; the method returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool iRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                CoilType eCoilMisalignment = CoilType.Type0_Expt;
                ObjComm.StartTestCase_V_1_3(49, eCoilMisalignment, SectionID.UNDEFINED_SECTION, true, true);
                ObjComm.Pol_UserInteractions(TestAction.ClickMessage, CoilType.Type1_Exact, true, true);
                ObjComm.WaitFor(500);
                // Here the ID sharing step passes true as its last flag, and the wait below takes
                // the literal 650 as its timing argument.
                ObjComm.Pol_UserInteractions(TestAction.ID_Sharing, eCoilMisalignment, true, true);
                ObjComm.waitforvalidMsgs(10, 650, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, eCoilMisalignment));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return iRetVal;
        }
        public bool ValidateTest()
        {
            bool iRetVal = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // This method returns whatever the detailed overload returns.
                    iRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Test Desc will be update inside the Validate Function
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return iRetVal;
        }
        /// <summary>
        /// Adds sub-result 1, then either the response check (sub-result 3) or an NA sequence
        /// result (sub-result 2), never both. Their constructors number them 3 and 4, not 2 and 3,
        /// and any exception is logged with the test id.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool iRetVal = false;

            try
            {
                QITestResult QItestcase1 = new QITestResult("TD_8_4_47 : Verify Power Transfer Phase", 1);
                QITestResult QItestcase2 = new QITestResult("TD_8_4_47 : Verify Sequence of packets", 3);
                QITestResult QItestcase3 = new QITestResult("TD_8_4_47 : Response of SRQ/rpr", 4);
                // Passing depends only on finding the negotiation phase with a NEGO message; a
                // null result leaves only sub-result 1, as NA.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.Negotiation_Phase, 0, 0, MsgType.NEGOTIATEMEASURES);
                if (qIPhaseControl != null)
                {
                    QItestcase1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QItestcase1);
                    QIMsg lastNEGO = null;
                    QIMsg lastSRQ = null;
                    List<MsgType> _FindMsgtype = new List<MsgType>
                    {MsgType.NEGOTIATEMEASURES,MsgType.SignalStrength};
                    List<MsgType> shutdown = new List<MsgType>();
                    List<QIMsg> qIMsgs = null;
                    // qIMsgs is produced here and feeds both the renegotiation grouping and the
                    // NEGO count in the else branch.
                    ObjComm.objhelper.GetAttachToShutdownGroups(qIvalidationhelper, out qIMsgs);
                    List<List<QIMsg>> SRQRPR_QI_Msgs_Sequences = ObjComm.objhelper.GetRenegotiateSequence(qIMsgs);
                    // Three or more renegotiation sequences go straight to the response check.
                    if (SRQRPR_QI_Msgs_Sequences.Count >= 3)
                    {
                        for (int ix = 0; ix < SRQRPR_QI_Msgs_Sequences.Count; ix++)
                        {
                            // Within each sequence, this looks for the response to the
                            // SignalStrength packet whose PWR_SO element equals 2; sequences with
                            // no such response are skipped.
                            QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(SRQRPR_QI_Msgs_Sequences[ix], MsgType.SignalStrength, MsgDecodedEnum.PWR_SO, (byte)2);
                            if (qIMsg != null)
                            {
                                // ACK, ACK_ and ACK_SHORT all count as FAIL, and any other
                                // response type counts as PASS; each sequence with a response
                                // updates sub-result 3 and adds its own description.
                                if ((qIMsg?.msgType == MsgType.ACK) || qIMsg?.msgType == MsgType.ACK_ || qIMsg?.msgType == MsgType.ACK_SHORT)
                                {
                                    QItestcase3.UpdateTestResult(TestResult.FAIL);
                                    QItestcase3.UpdateTestDesc("Response generated for SRQ/rpr packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is:  " + qIMsg.msgType.ToString());
                                }
                                else
                                {
                                    QItestcase3.UpdateTestResult(TestResult.PASS);
                                    QItestcase3.UpdateTestDesc("Response generated for SRQ/rpr packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + "is:  " + qIMsg.msgType.ToString());
                                }
                            }
                        }

                        // Every update in the loop sets PASS or FAIL, so a result still at RUNNING
                        // means no sequence produced a response.
                        if (QItestcase3.TestResult == TestResult.RUNNING)
                        {
                            QItestcase3.UpdateTestResult(TestResult.FAIL);
                            QItestcase3.UpdateTestDesc("No Response was generated for SRQ/rpr packet");
                        }
                        qITest.AddTest(QItestcase3);
                    }
                    else
                    {
                        // With fewer than three sequences, more than two NEGO packets in the whole
                        // capture still allow the same response check on whatever sequences exist.
                        // For example, 3 NEGOs and 1 sequence check that single sequence.
                        List<QIMsg> filteredqIMsgs = qIMsgs.FindAll((x) => (x.msgType == MsgType.NEGOTIATEMEASURES));
                        if (filteredqIMsgs.Count > 2)
                        {
                            if (SRQRPR_QI_Msgs_Sequences.Count > 0)
                            {
                                for (int ix = 0; ix < SRQRPR_QI_Msgs_Sequences.Count; ix++)
                                {
                                    QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(SRQRPR_QI_Msgs_Sequences[ix], MsgType.SignalStrength, MsgDecodedEnum.PWR_SO, (byte)2);
                                    if (qIMsg != null)
                                    {
                                        if ((qIMsg?.msgType == MsgType.ACK) || qIMsg?.msgType == MsgType.ACK_ || qIMsg?.msgType == MsgType.ACK_SHORT)
                                        {
                                            QItestcase3.UpdateTestResult(TestResult.FAIL);
                                            QItestcase3.UpdateTestDesc("Response generated for SRQ/rpr packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is:  " + qIMsg.msgType.ToString());
                                        }
                                        else
                                        {
                                            QItestcase3.UpdateTestResult(TestResult.PASS);
                                            QItestcase3.UpdateTestDesc("Response generated for SRQ/rpr packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + "is:  " + qIMsg.msgType.ToString());
                                        }
                                    }
                                }
                                if (QItestcase3.TestResult == TestResult.RUNNING)
                                {
                                    QItestcase3.UpdateTestResult(TestResult.FAIL);
                                    QItestcase3.UpdateTestDesc("No Response was generated for SRQ/rpr packet");
                                }
                                qITest.AddTest(QItestcase3);
                            }
                            else
                            {
                                // More than two NEGOs but no renegotiation sequence gives NA on
                                // sub-result 2.
                                QItestcase2.UpdateTestDesc("Tester unable to send sequence of messages i.e, NEGO SRQ/rpr for atleast 1 time.");
                                QItestcase2.UpdateTestResult(TestResult.NA);
                                qITest.AddTest(QItestcase2);
                            }
                        }
                        else
                        {
                            // Two or fewer NEGOs gives NA on sub-result 2, and no response check
                            // is run.
                            QItestcase2.UpdateTestDesc("Tester unable to send sequence of messages i.e, NEGO SRQ/rpr for atleast 3 times.");
                            QItestcase2.UpdateTestResult(TestResult.NA);
                            qITest.AddTest(QItestcase2);
                        }
                    }
                }
                else
                {
                    QItestcase1.UpdateTestDesc("Tester unable to send NEGO data packet ,Verify the setup and re run.");
                    QItestcase1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(QItestcase1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return iRetVal;
        }
        /// <summary>
        /// Lists the four packets reported while waiting: PING, NEGO, then two SignalStrength
        /// packets told apart by PPUIx_REGULAR for SRQ/rpr and PWR_EN for SRQ/en.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.PING, false, 1, MsgDecodedEnum.COILx_SATISFACTORY);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsg.Add(statusMessageElement1);

            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.NEGOTIATEMEASURES, false, 2, MsgDecodedEnum.COILx_SATISFACTORY);
            statusMessageElement2.strReceivedExpData = "Tester sent NEGO data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement2);

            StatusMessageElement statusMessageElement3 = new StatusMessageElement(MsgType.SignalStrength, false, 3, MsgDecodedEnum.PPUIx_REGULAR);
            statusMessageElement3.strReceivedExpData = "Tester sent SRQ/rpr data packet.";
            statusMessageElement3.strNotreceivedExpData = "Tester yet to send SRQ/rpr data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement3);

            StatusMessageElement statusMessageElement4 = new StatusMessageElement(MsgType.SignalStrength, false, 4, MsgDecodedEnum.PWR_EN);
            statusMessageElement4.strReceivedExpData = "Tester sent SRQ/en data packet.";
            statusMessageElement4.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement4);

            return new StatusMessage(statusMsg, 4);
        }
    }
}
