/*
 * Runs and checks a case in which the tester, right after a Configuration packet, sends an RP/4
 * renegotiation packet with a chosen payload, and the BSUT is expected to end power transfer.
 * ExecuteTestcase builds the extra packet bytes, starts the tester, waits for the status messages
 * from AddStatusMsgs and stores the capture as one QIvalidationhelper. ValidateTest then checks
 * only that first helper through its overload, so execution must come first. The overload yields
 * up to three sub-results: the RP/4 payload and placement, the T_terminate timing against the
 * power-removal packet, and the preceding Configuration packet. When no renegotiation phase is
 * found, the capture goes to the illegal-packet termination helper instead.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_17:PTX/CPX Test: End Power Transfer Forbidden when in the Renegotiation and Reconfiguration Phase
    /// </summary>
    #region TestCases
    class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_011 : iTestCase
    {
        #region Local variables
        private QI_TesterCommCfg m_ObjComm = null; // This object gives methods to communicate with BSUT 
        private TestCaseDetails testObj = null; // This is to get corresponding test case details
        private List<QIvalidationhelper> _qivalidation = null; // validation helper
        #endregion
        #region Properties
        /// <summary>
        /// This getting or setting test case details
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        /// <summary>
        /// Getting or setting TesterCommcfg object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }
        /// <summary>
        /// QI validation help object to perform validations depends on the subtest
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { this._qivalidation = value; }
            get { return this._qivalidation; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Creating the list here lets the Count check in ValidateTest route an empty capture to a
        /// manual check point.
        /// </summary>
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();//Mandatory
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Always returns false. Start_Service runs before the selection check and Stop_Service
        /// after it, so an unselected case still starts and stops the service but captures nothing.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool breturn = false;
            ObjComm.Start_Service(testCase.TestId);  //Start the Match QI coil =>  QI Baseline Coil as per Spec P10, P380, OR OBJECT    
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> bytlstrp = new List<byte>();
                // The bytes decoded for the RP enum replace the list allocated on the previous
                // line.
                bytlstrp = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP);
                // Three bytes are appended after the decoded RP bytes. The last two, 0x3A and
                // 0x12, are the values the validator expects to read back as the payload 0x3A12.
                bytlstrp.Add(4);
                bytlstrp.Add(0x3A);
                bytlstrp.Add(0x12);
                // The packet bytes built above travel with this start request, along with coil 3
                // and the ping phase.
                ObjComm.StartTestCase_V_1_3(17, CoilType.WPC_Coil_3,SectionID.Ping_Phase, true, true, bytlstrp,true);
                ObjComm.Pol_UserInteractions(TestAction.Measure_at__Reverseactivepoint, CoilType.WPC_Coil_3);
                ObjComm.WaitFor(500);
                //Set DUT to draw 2.5W power from USB power Supply(USB power only.QA) this suppose to send PR/RP-4. Tester keeps going in configuration phase because of this illegal packet.Step-5 in SUMM 1 excel
                ObjComm.Pol_UserInteractions(TestAction.Services_Verified);
                // Waits up to one minute for the two status steps from AddStatusMsgs, starting
                // from the current firmware message update count.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This is the entry read as index 0 by ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Coil_3));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return breturn;
        }
        public bool ValidateTest()
        {
            bool bReturn = false; // do not change its value 
            // In manual mode nothing is validated and false is returned.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current result back through UpdateTestResult
                    // after the overload has added its sub-results.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture was stored, which happens when the case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.eManual_Check_Point);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Always returns false. Sub-results are added to qITest, and exceptions are only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bReturn = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_17 : Verify RP/4 packet", 1);
                QITestResult qITest3 = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qITest4 = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);
                double dT_terminate = 0;
                // Looks for the renegotiation phase. If none exists, the run is judged by the
                // illegal-packet termination helper at the bottom.
                QIPhaseControl epnqic = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ReNeg_Phase, 0, 1);
                if (epnqic != null)
                {
                    // The RP/4 packet is taken from within the renegotiation phase, and the later
                    // checks measure against it.
                    QIMsg qIMsgRp4 = ObjComm.objhelper.GetExpectedPacketfromPhase(epnqic, MsgType.RenegotiationPacket_4, 1);
                    if (qIMsgRp4 != null)
                    {
                        #region Verify A.13
                        ObjComm.objhelper.VerifyRPP(qITest1, qIMsgRp4, 4);
                        // Searches backwards from the renegotiation phase's index for the
                        // identification and configuration phase that should contain the
                        // Configuration packet.
                        QIPhaseControl previouspc = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, epnqic.index);
                        if (previouspc != null)
                        {
                            QIMsg qicfgs = ObjComm.objhelper.GetExpectedPacketfromPhase(previouspc, MsgType.Configuration, 1);
                            if(qicfgs != null)
                            {
                                QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsgRp4.iMsgElements, MsgDecodedEnum.TUsageBitPatternPercentage);
                                // Compares the decoded payload with the two payload bytes given to
                                // the tester at start.
                                if (qIMsgElement.ParamValue == 0x3A12)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + qIMsgElement.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                                    qITest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + qIMsgElement.ParamValue.ToString("X"));
                                }
                                // Takes the packet that directly follows the Configuration packet.
                                // qITest1 is updated again according to whether that packet has
                                // the RP/4 type, so the placement check comes after the payload
                                // check.
                                QIMsg immqicfg = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, qicfgs, true);
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, immqicfg.GlobalPktIndex, immqicfg.dStartTime, immqicfg.dStopTime);
                                if (immqicfg.msgType == qIMsgRp4.msgType)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("RP packet is sent next immediate to CFG packet");
                                    qITest.AddTest(qITest1);

                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                                    qITest1.UpdateTestDesc("RP packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }

                                #endregion

                                #region Verify A.15

                                // The power transfer phase is searched for from the renegotiation
                                // phase's index onward.
                                QIPhaseControl epcpt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PowerTransfer_Phase, epnqic.index, 1);
                                if (epcpt != null)
                                {
                                    QIMsg qIMsgpt = ObjComm.objhelper.GetExpectedPacketfromPhase(epcpt, MsgType.PowerRemoval, 1);
                                    // T_terminate is measured from the RP/4 packet to the
                                    // power-removal packet of that phase, and the result goes into
                                    // qITest3.
                                    ObjComm.objhelper.GetT_terminate(qITest3, qIMsgpt, qIMsgRp4);
                                    qITest.AddTest(qITest3);
                                }
                                else
                                {
                                    // No power transfer phase after renegotiation is treated as a
                                    // failure to detach within the limit.
                                    qITest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITest3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest3);
                                }
                                #endregion
                                #region Verify A.1
                                // The Configuration packet is checked with -1 for both numeric
                                // arguments.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITest4, qicfgs, -1, -1);
                                qITest.AddTest(qITest4);
                                #endregion

                            }
                            else
                            {
                                qITest4.UpdateTestResult(TestResult.eManual_Check_Point);
                                qITest4.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITest4);
                            }
                        }
                        else
                        {
                            qITest4.UpdateTestResult(TestResult.eManual_Check_Point);
                            qITest4.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest4);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                        qITest1.UpdateTestDesc("Tester unable to send RP/4 packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // Handles runs without a renegotiation phase, using the message length that
                    // belongs to the RP/4 type.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.RenegotiationPacket_4));
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.eDetail, this.testCase.TestId + " --> ValidateTest()" + ex); }
            return bReturn;
        }

        /// <summary>
        /// Two ordered steps, the Configuration packet and then the RP/4 packet. The count of 2
        /// given to StatusMessage must match the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SME = new List<StatusMessageElement>();
            StatusMessageElement qmsg = new StatusMessageElement(MsgType.Configuration, false, 1);
            qmsg.strReceivedExpData = "Tester sent Configuration packet."; qmsg.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            SME.Add(qmsg);
            StatusMessageElement qmsg1 = new StatusMessageElement(MsgType.RenegotiationPacket_4, false, 2);
            qmsg1.strReceivedExpData = "Tester sent RP data packet."; qmsg1.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            SME.Add(qmsg1);
            StatusMessage s = new StatusMessage(SME, 2);
            return s;
        }
        #endregion
    }
    #endregion
}
