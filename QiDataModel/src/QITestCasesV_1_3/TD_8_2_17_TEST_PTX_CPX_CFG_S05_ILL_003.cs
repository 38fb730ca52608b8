/*
 * Runs one compliance case in which the tester sends an illegal General Request after its
 * Configuration packet, then judges how the transmitter under test responds. ExecuteTestcase
 * drives the tester through the shared QI_TesterCommCfg object. For a selected case it stores one
 * captured message set in qIvalidationhelpers. ValidateTest must run afterwards, because it reads
 * only the first stored capture. The validating overload starts at the identification phase
 * holding the request, searches back to the selection phase holding CFG and forward to any
 * power-transfer phase, and adds up to three sub-results to the case's result object.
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
    /// TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_003.
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_003 : iTestCase
    {

        /// <summary>
        /// Shared tester object taken from GetTesterCommCfgObject in the constructor; every
        /// service, prompt, capture and analysis call in this class goes through it, and the
        /// ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before ExecuteTestcase or ValidateTest is called, because
        /// both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures gathered by ExecuteTestcase, one per selected run; ValidateTest checks only
        /// element 0, so a capture appended by a later run on the same instance is not the one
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
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_003()
        {
            // After construction both fields are ready, so only testCase still has to be assigned
            // before the case is run.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>() ;
        }

        /// <summary>
        /// Service start and stop bracket the whole run even when the case is not selected, and the
        /// method returns false on every path; the outcome is carried by the stored capture, not
        /// the return value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;



            ObjComm.Start_Service(testCase.TestId);
            // An unselected case captures nothing and leaves the list empty, so ValidateTest later
            // reports NA.
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> lsENcodeDecodeVal = new List<byte>();

                // Unlike the DSR case, no extra byte is appended; the decoded test-case bytes
                // alone drive the illegal GRQ.
                lsENcodeDecodeVal = ObjComm.EnumDecodeV_1_3(QiDataModel.AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);

                // The decoded bytes are passed unchanged as the last argument; the operator
                // prompts that follow must be answered in this order.
                ObjComm.StartTestCase_V_1_3(
                    17,
                    TeldeVio.QIHelper.QCoilType,
                    TeldeVio.SectionID.SEC8,
                    false,
                    true,
                    lsENcodeDecodeVal
                    );
                ObjComm.Pol_UserInteractions(TestAction.UI_CLICK_TEST, TeldeVio.QIHelper.QCoilType, true, true);


                // The part-removal prompt is issued only after WaitFor(500) following the click
                // prompt.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.UI_PART_REMOVAL_QSUT, TeldeVio.QIHelper.QCoilType, true, true);
                // Waits against the expectation list from AddStatusMsgs, bounded by the one-minute
                // delay from QITimingParameters; its result is not checked, so the snapshot below
                // is stored whether or not both packets arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TeldeVio.QIHelper.QCoilType));

            }
            // Sits outside the selection check so it always pairs with Start_Service at the top.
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
        /// Adds sub-results to qITest according to how far the capture gets. When the
        /// identification phase, the GRQ, the selection phase and the CFG are all found, all three
        /// are added in the order packet, T_terminate, configuration. If only the CFG is missing,
        /// qIconfig alone is added. Exceptions are logged, and the method returns false on every
        /// path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                // The second constructor argument numbers the sub-results 1 to 3.
                QITestResult qIPkt_Iden = new QITestResult("TD_8_2_17 : Verify GRQ/cap packet", 1);
                QITestResult qITerm = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qIconfig = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);
               
                double timing = 0;
                // The illegal GRQ shows up in an identification phase, the first one in the
                // capture being used.
                QIPhaseControl _capPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, 0, 1);

                if (_capPhase != null)
                {
                    // Takes the first General Request inside the chosen identification phase.
                    QIMsg _caprqstpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_capPhase, MsgType.GeneralRequest, 1);

                    if (_caprqstpkt != null)
                    {

                        // CFG is searched for backwards from the identification phase holding the
                        // GRQ.
                        QIPhaseControl _configPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SELECTION, _capPhase.index);

                        if (_configPhase != null)
                        {
                            // Takes the first Configuration packet in the selection phase that
                            // precedes the GRQ's phase.
                            QIMsg _configpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_configPhase, MsgType.Configuration, 1);
                            if (_configpkt != null)
                            {
                                QIMsgElement _grqelemtnt = ObjComm.objhelper.GetQIdecodedElement(_caprqstpkt.iMsgElements, MsgDecodedEnum.GENERAL_REQUEST);
                                // The request is compared via DecodedVal but reported via
                                // ParamValue; a mismatch makes the case NA, not a fail.
                                if (_grqelemtnt.DecodedVal == 0x31)
                                {
                                    qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                                    qIPkt_Iden.UpdateTestDesc("Tester sent GRQ data packet with request as " + _grqelemtnt.ParamValue.ToString("X"), -1);
                                }
                                else
                                {
                                    qIPkt_Iden.UpdateTestResult(TestResult.NA);
                                    qIPkt_Iden.UpdateTestDesc("Tester sent GRQ data packet with request as " + _grqelemtnt.ParamValue.ToString("X")+", expected is 31", -1);
                                }
                                // The packet right after CFG must be the GRQ; a match passes only a
                                // GRQ with the expected request, and chkpkt is not null-checked.
                                QIMsg chkpkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, _configpkt, true);
                                // The sub-result is mapped to the index and timing of the packet
                                // that follows CFG, not of the GRQ found earlier.
                                ModuleHelper.Map_TestResult_Index_Timing(qIPkt_Iden, chkpkt.GlobalPktIndex, chkpkt.dStartTime, chkpkt.dStopTime);
                                // Only message types are compared, so any General Request directly
                                // after CFG counts as adjacent.
                                if (chkpkt.msgType == _caprqstpkt.msgType)
                                {
                                    // PASS is set again only for the expected value. A GRQ whose
                                    // DecodedVal is 0x20 keeps the NA set above, while its
                                    // description is replaced by the adjacency text below.
                                    if (_grqelemtnt.DecodedVal == 0x31)
                                        qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                                    qIPkt_Iden.UpdateTestDesc("GRQ packet is sent next immediate to CFG packet", -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }
                                else
                                {
                                    qIPkt_Iden.UpdateTestResult(TestResult.NA);
                                    qIPkt_Iden.UpdateTestDesc("GRQ packet is not sent next immediate to CFG packet, Verify the setup and rerun", -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }

                                // Power transfer after the GRQ's phase means the transmitter kept
                                // going instead of terminating.
                                QIPhaseControl _pterm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,Phase_Type.Power_Transfer_Phase, _capPhase.index, 1);

                                // The power-transfer search starts at the index of the GRQ's phase
                                // and takes the first match.
                                if (_pterm != null)
                                {
                                    // Null when that phase holds no End Power Transfer packet; it
                                    // is passed to GetT_terminate as it is.
                                    QIMsg _ptermpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_pterm, MsgType.EndPowerTransfer, 1);

                                    // T_terminate is measured from the GRQ packet to the EPT in
                                    // the power-transfer phase.
                                    ObjComm.objhelper.GetT_terminate(qITerm, _ptermpkt, _caprqstpkt);
                                    qITest.AddTest(qITerm);
                                }
                                else
                                {
                                    // No later power-transfer phase is reported as failing to
                                    // detach within 28 ms.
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
                                // Only qIconfig is added on this path; the packet and timing
                                // sub-results are not reported.
                                qIconfig.UpdateTestResult(TestResult.NA);
                                qIconfig.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.", -1);
                                qITest.AddTest(qIconfig);
                            }
                        }
                        else
                        {
                            // When no selection phase precedes the GRQ's phase, again only
                            // qIconfig is reported.
                            qIconfig.UpdateTestResult(TestResult.NA);
                            qIconfig.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                            qITest.AddTest(qIconfig);
                        }
                    }
                    else
                    {
                        // An identification phase without a General Request reports only the
                        // packet sub-result.
                        qIPkt_Iden.UpdateTestResult(TestResult.NA);
                        qIPkt_Iden.UpdateTestDesc("Tester unable to send GRQ/cap packet", -1);
                        qITest.AddTest(qIPkt_Iden);
                    }

                }
                else
                {
                    // Without an identification phase, termination is judged with the GRQ packet
                    // length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qIPkt_Iden, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
                    qITest.AddTest(qIPkt_Iden);
                }

            }
            catch (Exception ex)
            {
                // Sub-results added before the exception stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_LEVEL, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return retval;
        }







        #endregion

        /// <summary>
        /// Builds the expectation list used by waitforvalidMsgs: Configuration at order 1 and
        /// General Request at order 2, each with operator texts for the received and
        /// not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _msgs = new List<StatusMessageElement>();

            StatusMessageElement _msg1 = new StatusMessageElement(MsgType.Configuration, false, 1);
            _msg1.strReceivedExpData = "Tester sent Configuration packet.";
            _msg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            _msgs.Add(_msg1);
            StatusMessageElement _msg2 = new StatusMessageElement(MsgType.GeneralRequest, false, 2);
            _msg2.strReceivedExpData = "Tester sent General Request data packet.";
            _msg2.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            _msgs.Add(_msg2);

            // CFG is awaited first, then the General Request.
            return new StatusMessage(_msgs, 2);
        }
    }
}
