/*
 * Runs one compliance case in which the tester sends an illegal Negotiate packet after its
 * Configuration packet, then judges how the transmitter under test responds. ExecuteTestcase
 * drives the shared QI_TesterCommCfg object and stores one capture per selected run. ValidateTest
 * must follow, because it validates only the first stored capture. The validating overload chooses
 * the phase type from the DUT profile. It then finds the NEGO packet, the CFG in the selection
 * phase before it, and any later power-transfer phase, adding up to three sub-results to the
 * case's result object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using TelroTra;

using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// This class implements specification based testcase 
    /// TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_015.
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_015 : iTestCase
    {
        /// <summary>
        /// Shared tester object taken from GetTesterCommCfgObject in the constructor; all service,
        /// prompt, capture and analysis calls go through it, and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before ExecuteTestcase or ValidateTest is called, because
        /// both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures gathered by ExecuteTestcase, one per selected run; only element 0 is ever
        /// validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        #region "iTestcase Overrides"
        /// <summary>
        /// Gets or sets the Testcase
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// To Get the Singleton Object of the Comm class
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        /// <summary>
        /// A list assigned here must not be null, because ValidateTest reads its Count directly.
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

        /// <summary>
        /// Class constructor
        /// </summary>
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_015()
        {
            // After construction only testCase remains to be assigned before the case is run.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start and stop bracket the run even for an unselected case, and false is returned on
        /// every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;



            ObjComm.Start_Service(testCase.TestId);
            // An unselected case leaves the capture list empty, which ValidateTest later reports
            // as NA.
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> lsENcodeDecodeVal = new List<byte>();

                // No extra byte is appended; the decoded Illegal_NEGO bytes are the whole payload
                // passed to StartTestCase_V_1_3.
                lsENcodeDecodeVal = ObjComm.EnumDecodeV_1_3(QiDataModel.AdditionalTestcasesEnum_V_1_3.Illegal_NEGO);

                ObjComm.StartTestCase_V_1_3(
                    17,
                    TeldeVio.QIHelper.QCoilType,
                    TeldeVio.SectionID.SEC8,
                    false,
                    true,
                    lsENcodeDecodeVal
                    );
                // The click prompt comes first, then the part-removal prompt after WaitFor(500).
                ObjComm.Pol_UserInteractions(TestAction.UI_CLICK_TEST, TeldeVio.QIHelper.QCoilType, true, true);


                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.UI_PART_REMOVAL_QSUT, TeldeVio.QIHelper.QCoilType, true, true);
                // Waits against the CFG-then-NEGO list from AddStatusMsgs, bounded by the
                // one-minute delay; its result is not checked, so the next line stores the
                // snapshot either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TeldeVio.QIHelper.QCoilType));
            }
            // Placed outside the selection check so it always pairs with Start_Service.
            ObjComm.Stop_Service(testCase.TestId);

            return retval;
        }

        /// <summary>
        /// In manual mode nothing is updated and false is returned; otherwise the first capture is
        /// validated, or the case is marked NA when there is none.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the aggregate result after the overload has added its
                    // sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return retval;
        }



        #endregion




        #region "User Defined Methods"



        /// <summary>
        /// Adds sub-results to qITest according to how far the capture gets. With the phase, the
        /// NEGO packet, the selection phase and the CFG all found, it adds the packet, T_terminate
        /// and configuration results in that order. If the selection phase is missing, only
        /// qIconfig is added. Exceptions are logged, and the method returns false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                // The second constructor argument numbers the sub-results 1 to 3.
                QITestResult qIPkt_Iden = new QITestResult("TD_8_2_17 : Verify NEGO packet", 1);
                QITestResult qITerm = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qIconfig = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);

                double timing = 0;
                QIPhaseControl _pwrphase = new QIPhaseControl();
                Phase_Type _ptype = Phase_Type.CONFIG;
                // A BPP transmitter never leaves configuration, so the NEGOTIATE packet is looked
                // for in the configuration phase; other profiles put it in a negotiation phase.
                if (QIHelper._dutProfile != DutProfile.BPP)
                    _ptype = Phase_Type.Negotiation_Phase;

                // Takes the first phase of the chosen type from the start of the capture; for a
                // BPP profile this is the first CONFIG phase.
                _pwrphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, _ptype, 0, 1);
                if (_pwrphase != null)
                {
                    // Takes the first NEGO packet inside that phase.
                    QIMsg _setptpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_pwrphase, MsgType.NEGO, 1);
                    if (_setptpkt != null)
                    {
                        // Marked PASS as soon as a NEGOTIATE packet is found; the adjacency check
                        // below can override this with NA.
                        qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                        // The CFG packet must precede the phase holding NEGOTIATE, found by
                        // searching backwards from that phase's index.
                        QIPhaseControl _configPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SELECTION, _pwrphase.index);

                        if (_configPhase != null)
                        {
                            // Takes the first Configuration packet in the selection phase that
                            // precedes the NEGO phase.
                            QIMsg _configpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_configPhase, MsgType.Configuration, 1);
                            if (_configpkt != null)
                            {
                                // The packet right after CFG must be NEGOTIATE; chkpkt is not
                                // null-checked, so a capture ending at CFG throws into the catch.
                                QIMsg chkpkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, _configpkt, true);
                                // The sub-result is mapped to the index and timing of the packet
                                // after CFG, not of the NEGO packet found earlier.
                                ModuleHelper.Map_TestResult_Index_Timing(qIPkt_Iden, chkpkt.GlobalPktIndex, chkpkt.dStartTime, chkpkt.dStopTime);
                                // Only message types are compared, so any NEGO packet directly
                                // after CFG counts as adjacent.
                                if (chkpkt.msgType == _setptpkt.msgType)
                                {
                                    // No field of the NEGO packet is inspected, so PASS here rests
                                    // only on its type and its position after CFG.
                                    qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                                    qIPkt_Iden.UpdateTestDesc("NEGO packet is sent next immediate to CFG packetat " + ModuleHelper.FormatTime(_setptpkt.dStartTime, Units.US), -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }
                                else
                                {
                                    qIPkt_Iden.UpdateTestResult(TestResult.NA);
                                    qIPkt_Iden.UpdateTestDesc("NEGO packet is not sent next immediate to CFG packet, Verify the setup and rerun", -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }

                                // Power transfer after the NEGOTIATE phase means the transmitter
                                // did not end the transfer.
                                QIPhaseControl _pterm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _pwrphase.index, 1);

                                // The search starts at the NEGO phase's index and takes the first
                                // power-transfer phase found.
                                if (_pterm != null)
                                {
                                    // Null when that phase holds no End Power Transfer packet;
                                    // GetT_terminate receives it as it is.
                                    QIMsg _ptermpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_pterm, MsgType.EndPowerTransfer, 1);

                                    // Timing runs from the NEGOTIATE packet to the EPT of the
                                    // power-transfer phase.
                                    ObjComm.objhelper.GetT_terminate(qITerm, _ptermpkt, _setptpkt);
                                    qITest.AddTest(qITerm);
                                }
                                else
                                {
                                    // No power transfer after NEGOTIATE is reported as a failure
                                    // to detach within 28 ms.
                                    qITerm.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                    qITerm.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITerm);
                                }
                                // The configuration packet is verified whatever the outcome of the
                                // packet and timing checks.
                                ObjComm.objhelper.VerifyConfigurationPacket(qIconfig, _configpkt);
                                qITest.AddTest(qIconfig);
                            }
                            else
                            {
                                // Only qIconfig is added on this path, even though qIPkt_Iden was
                                // already marked PASS.
                                qIconfig.UpdateTestResult(TestResult.NA);
                                qIconfig.UpdateTestDesc("Tester unable to send CFG packet , verify the set up and rerun.", -1);
                                qITest.AddTest(qIconfig);
                            }
                        }
                        else
                        {
                            // When no selection phase precedes the NEGO phase, only qIconfig is
                            // reported.
                            qIconfig.UpdateTestResult(TestResult.NA);
                            qIconfig.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                            qITest.AddTest(qIconfig);
                        }
                    }
                    else
                    {
                        // The PASS set for a found packet is never reached on this path, so the
                        // packet sub-result is NA.
                        qIPkt_Iden.UpdateTestResult(TestResult.NA);
                        qIPkt_Iden.UpdateTestDesc("Tester unable to send NEGO data packet", -1);
                        qITest.AddTest(qIPkt_Iden);
                    }

                }
                else
                {
                    // When no phase holding NEGOTIATE was found, termination is judged using the
                    // NEGOTIATE packet length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qIPkt_Iden, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
                    qITest.AddTest(qIPkt_Iden);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged; whatever sub-results were added remain and false is
                // returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_LEVEL, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retval;
        }







        #endregion
        /// <summary>
        /// Builds the expectation list used by waitforvalidMsgs: Configuration at order 1 and NEGO
        /// at order 2, each with operator texts for the received and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _msgs = new List<StatusMessageElement>();

            StatusMessageElement _msg1 = new StatusMessageElement(MsgType.Configuration, false, 1);
            _msg1.strReceivedExpData = "Tester sent Configuration packet.";
            _msg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            _msgs.Add(_msg1);
            StatusMessageElement _msg2 = new StatusMessageElement(MsgType.NEGO, false, 2);
            _msg2.strReceivedExpData = "Tester sent NEGO data packet.";
            _msg2.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            _msgs.Add(_msg2);
            // CFG is awaited first, then NEGOTIATE.
            return new StatusMessage(_msgs, 2);
        }
    }
}
