/*
 * Runs test TD_8_2_17 against the tester and then grades the traffic it captured. ExecuteTestcase
 * starts the service and, if the test is selected, does the following: builds a DSR payload ending
 * in 0x33, starts the test case, simulates a click and then a part removal, waits for
 * Configuration and DSR packets, and stores the captured messages as one QIvalidationhelper.
 * ValidateTest passes the first stored helper to its overload, unless manual mode is on. The
 * overload finds the configuration phase and its DSR packet, the selection phase before it with
 * its Configuration packet, and the power transfer phase after it. It then adds subresults for the
 * DSR packet, T_terminate and the Configuration packet. ExecuteTestcase must run before
 * ValidateTest, because validation reads the list that execution fills.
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
    /// TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_014.
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_014 : iTestCase
    {
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject. Every tester call and every
        /// objhelper lookup in this class goes through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run, but ValidateTest only ever
        /// grades index 0.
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
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_014()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created empty here so that the Count check in ValidateTest works even if
            // ExecuteTestcase never added anything.
            this._qivalidation = new List<QIvalidationhelper>() ;
        }

        public bool ExecuteTestcase()
        {
            bool retval = false;



            // Start_Service and Stop_Service bracket the run whether or not the test is selected.
            // An unselected test stores no helper, so ValidateTest later reports NA.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> lsENcodeDecodeVal = new List<byte>();

                // The empty list above is replaced by the result of EnumDecodeV_1_3 for DSR. The
                // appended 0x33 is the same value the validation overload later requires in the
                // decoded DSR element.
                lsENcodeDecodeVal = ObjComm.EnumDecodeV_1_3(QiDataModel.AdditionalTestcasesEnum_V_1_3.DSR);

                lsENcodeDecodeVal.Add(0x33);

                ObjComm.StartTestCase_V_1_3(
                    17,
                    TeldeVio.QIHelper.QCoilType,
                    TeldeVio.SectionID.SEC8,
                    false,
                    true,
                    lsENcodeDecodeVal
                    );
                ObjComm.Pol_UserInteractions(TestAction.UI_CLICK_TEST, TeldeVio.QIHelper.QCoilType, true, true);


                // Pauses for 500 between the click and the part removal, so the two interactions
                // are not sent back to back.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.UI_PART_REMOVAL_QSUT, TeldeVio.QIHelper.QCoilType, true, true);
                // Waits for the packets described by AddStatusMsgs, using 10, the one-minute
                // timing parameter and the firmware update count. Getupdatedmsgs then snapshots
                // whatever was captured into the new helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TeldeVio.QIHelper.QCoilType));
            }
            ObjComm.Stop_Service(testCase.TestId);

            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the parent's own TestResult after the overload has added its
                    // subresults to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when no capture was stored, for example when the test was not
                    // selected, so the run is marked NA rather than FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return retval;
        }



        #endregion




        #region "User Defined Methods"



        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                // The three subresults are numbered 1 to 3. Each is added to qITest only on the
                // paths below that reach it, so a run can end with fewer than three.
                QITestResult qIPkt_Iden = new QITestResult("TD_8_2_17 : Verify DSR/poll packet", 1);
                QITestResult qITerm = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qIconfig = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);

                double timing = 0;
                
                // Searches the captured phases for a CONFIG phase, starting at index 0. If none is
                // found, the run goes to the illegal-packet termination check at the end.
                QIPhaseControl _idenPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CONFIG, 0, 1);

                if (_idenPhase != null)
                {
                    QIMsg _idenpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_idenPhase, MsgType.DataStreamResponse, 1);
                    if (_idenpkt != null)
                    {
                        QIMsgElement _dsrElement = ObjComm.objhelper.GetQIdecodedElement(_idenpkt.iMsgElements, MsgDecodedEnum.DSR);
                        // The DSR subresult passes only when the decoded DSR parameter equals
                        // 0x33, the byte appended in ExecuteTestcase. Any other value gives NA,
                        // not FAIL.
                        if (_dsrElement.ParamValue == 0x33)
                        {
                            qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                            qIPkt_Iden.UpdateTestDesc("Tester sent DSR/Poll data packet ", -1);
                        }
                        else
                        {
                            qIPkt_Iden.UpdateTestResult(TestResult.NA);
                            qIPkt_Iden.UpdateTestDesc("Tester failed to send DSR/Poll data packet", -1);
                        }
                        // Looks backward from the configuration phase index for a SELECTION phase,
                        // whose first Configuration packet is the reference point for the ordering
                        // check.
                        QIPhaseControl _configPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SELECTION, _idenPhase.index);

                        if (_configPhase != null)
                        {
                            QIMsg _configpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_configPhase, MsgType.Configuration, 1);
                            if (_configpkt != null)
                            {
                                // Takes the message adjacent to the Configuration packet and maps
                                // its index and times onto the DSR subresult. If that message has
                                // the DSR packet's type, the DSR is counted as sent immediately
                                // after CFG.
                                QIMsg chkpkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, _configpkt, true);
                                ModuleHelper.Map_TestResult_Index_Timing(qIPkt_Iden, chkpkt.GlobalPktIndex, chkpkt.dStartTime, chkpkt.dStopTime);
                                if (chkpkt.msgType == _idenpkt.msgType)
                                {
                                    if (_dsrElement.ParamValue == 0x33)
                                        qIPkt_Iden.UpdateTestResult(TestResult.PASS);
                                    qIPkt_Iden.UpdateTestDesc("DSR packet is sent immediate after to CFG packetat " + ModuleHelper.FormatTime(_idenpkt.dStartTime, Units.US), -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }
                                else
                                {
                                    qIPkt_Iden.UpdateTestResult(TestResult.NA);
                                    qIPkt_Iden.UpdateTestDesc("DSR packet is not sent immediate after to CFG packet, Verify the setup and rerun", -1);
                                    qITest.AddTest(qIPkt_Iden);
                                }

                                // Looks for a power transfer phase after the configuration phase
                                // index. T_terminate is measured from the DSR packet to the
                                // EndPowerTransfer packet in that phase.
                                QIPhaseControl _pterm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _idenPhase.index, 1);

                                if (_pterm != null)
                                {
                                    QIMsg _ptermpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_pterm, MsgType.EndPowerTransfer, 1);

                                    ObjComm.objhelper.GetT_terminate(qITerm, _ptermpkt, _idenpkt);
                                    qITest.AddTest(qITerm);
                                }
                                else
                                {
                                    // Without a later power transfer phase, T_terminate is
                                    // recorded as FAIL with the detach message.
                                    qITerm.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                    qITerm.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITerm);
                                }
                                // The Configuration packet is verified whatever the T_terminate
                                // outcome was.
                                ObjComm.objhelper.VerifyConfigurationPacket(qIconfig, _configpkt);
                                qITest.AddTest(qIconfig);
                            }
                            else
                            {
                                qIconfig.UpdateTestResult(TestResult.NA);
                                qIconfig.UpdateTestDesc("Tester unable to send CFG packet , verify the set up and rerun.", -1);
                                qITest.AddTest(qIconfig);
                            }
                        }
                        else
                        {
                            qIconfig.UpdateTestResult(TestResult.NA);
                            qIconfig.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                            qITest.AddTest(qIconfig);
                        }
                    }
                    else
                    {
                        qIPkt_Iden.UpdateTestResult(TestResult.NA);
                        qIPkt_Iden.UpdateTestDesc("Tester unable to send DSR/poll data packet", -1);
                        qITest.AddTest(qIPkt_Iden);
                    }

                }
                else
                {
                    // With no configuration phase, the helper is checked for illegal-packet
                    // termination, using the DSR message length derived from the enum.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qIPkt_Iden, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.DataStreamResponse));
                    qITest.AddTest(qIPkt_Iden);
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged with the test id. Subresults added before it stay on
                // qITest, and the returned value is unchanged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_LEVEL, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retval;
        }







        #endregion
        /// <summary>
        /// Builds the two packets the wait in ExecuteTestcase looks for: Configuration as element 1
        /// and DSR as element 2. Each has the prompt shown once it is received and the prompt shown
        /// while it is still missing, and the StatusMessage is created with a count of 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _msgs = new List<StatusMessageElement>();

            StatusMessageElement _msg1 = new StatusMessageElement(MsgType.Configuration, false, 1);
            _msg1.strReceivedExpData = "Tester sent Configuration packet.";
            _msg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            _msgs.Add(_msg1);
            StatusMessageElement _msg2 = new StatusMessageElement(MsgType.DataStreamResponse, false, 2);
            _msg2.strReceivedExpData = "Tester sent DSR data packet.";
            _msg2.strNotreceivedExpData = "Tester yet to send DSR data packet, please adjust the coil!";
            _msgs.Add(_msg2);
            return new StatusMessage(_msgs, 2);
        }
    }
}
