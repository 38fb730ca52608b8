/*
 * Runs one compliance case in which the tester, loaded with bytes decoded from the Illegal_WPID_LO
 * entry, transmits on coil L12 while the operator is prompted through coil adjustment and power
 * activation, and then judges the unit's reaction from the captured traffic. ExecuteTestcase
 * drives the tester and stores the capture as a QIvalidationhelper in qIvalidationhelpers.
 * ValidateTest() later reads the first stored helper and adds sub-results to the case's result
 * object, so execution must come before validation. Sub-test 1 checks two decoded fields of the
 * sent packet and sub-test 2 measures T_terminate. When the power-activation phase is absent, an
 * illegal-packet termination check replaces both.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_022 : iTestCase
    {
        #region global declaration
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject; every tester action, phase lookup
        /// and packet lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, because both read TestId
        /// and TestResultObject from it without a null check.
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
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest; each execution appends a helper, but
        /// validation reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion


        #region TestCaseExecution
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_022()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service bracket the run under the same TestId; an unselected case
        /// only starts and stops the service.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            { 
               List<byte> Data = new List<byte>();
               // Unlike the ADT cases, the transmit bytes come whole from decoding an enum entry,
               // not from a header byte plus a generated payload.
               Data =ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_LO);
               // Hands the tester the coil, the section and the byte list to send; the coil given
               // here must match the coil used in the prompts and in the helper below.
               ObjComm.StartTestCase_V_1_3(8, CoilType.COIL_L12_V_1_3, SectionID.Section_8Watt_5_8_2, false, true, Data);
               // The coil is adjusted first, then after the WaitFor(500) pause the power supply is
               // activated, which is the order the operator is prompted in.
               ObjComm.Pol_UserInteractions(TestAction.Adjust_Coil_x, CoilType.COIL_L12_V_1_3, true);
               ObjComm.WaitFor(500);
               ObjComm.Pol_UserInteractions(TestAction.Activate_Power_Supply_x, CoilType.COIL_L12_V_1_3, true);
               // Blocks on the capture using the one-minute timing parameter, showing the operator
               // the status texts built by AddStatusMsgs.
               ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
               // Wraps the messages captured so far in a helper tagged with no compliance subtest
               // and coil L12, for ValidateTest to read later.
               qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_L12_V_1_3));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
        }
        /// <summary>
        /// Does nothing in manual mode and returns false; in automatic mode an empty helper list
        /// marks the whole case INCOMPLETE with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }
        /// <summary>
        /// Exceptions are caught and logged at INFO level, so a failure part-way keeps any
        /// sub-tests already added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_8 : Verify WPID/lo packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);

                // This case looks for the packet in the power-activation phase, while the ADT
                // cases look in the coil-adjustment phase.
                QIPhaseControl QiPhase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Activate_Power_Supply_Phase_1_3);
                if (QiPhase3 != null)
                {
                    QIMsg qimsg =ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhase3, MsgType.Tester_IllegalWPid_Msg);
                    if (qimsg != null)
                    {
                        // Links sub-test 1 to the packet's global index and its start and stop
                        // times, so the report can point at the captured packet.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime);

                        // If either lookup yields null, reading ParamValue throws and the catch
                        // block logs it before sub-test 1 is added.
                        QIMsgElement QiMsgElement1 =ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.PRU_STATE);
                        QIMsgElement QiMsgElement2 =ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.PCH_CRC16);
                        
                        // Both decoded values must equal the fixed constants for PASS. A mismatch
                        // gives INCOMPLETE, not FAIL, and the same texts are written either way.
                        // For example, a CRC value of 0x53d6 prints as "0x53D6" through
                        // ToString("X").
                        if (QiMsgElement1.ParamValue == 2330273 & QiMsgElement2.ParamValue == 0x53d6)
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest1.UpdateTestDesc("Tester sent WPID data packet is 0x" + QiMsgElement1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qimsg.dStartTime));
                            qITest1.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + QiMsgElement2.ParamValue.ToString("X"));
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.INCOMPLETE);
                            qITest1.UpdateTestDesc("Tester sent WPID data packet is 0x" + QiMsgElement1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qimsg.dStartTime));
                            qITest1.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + QiMsgElement2.ParamValue.ToString("X"));
                        }
                        qITest.AddTest(qITest1);
                        // Passes QiPhase3.index so the termination phase is looked up relative to
                        // the phase in which the packet was found.
                        QIPhaseControl testQiPhase5 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Verify_Termination_Phase, QiPhase3.index);
                        if (testQiPhase5 != null)
                        {
                            QIMsg qimsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(testQiPhase5, MsgType.Observed_PRU_Stable_2_1);
                            // GetT_terminate fills qITest2 from the termination-phase packet and
                            // the sent packet.
                            ObjComm.objhelper.GetT_terminate(qITest2, qimsg1, qimsg);
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // A missing termination phase counts as FAIL, with a fixed message
                            // instead of a measured time.
                            qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // Without the sent packet, only sub-test 1 is added as INCOMPLETE, and
                        // T_terminate is not reported.
                        qITest1.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest1.UpdateTestDesc("Tester unable to send WPID/lo packet,Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else //ValdiateIllegal Packet Behaviour
                {
                    // The fallback check is given the message length looked up for
                    // WirelessPowerIDPacketMSB, and only sub-test 1 is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketMSB));
                    qITest.AddTest(qITest1);
                }                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }
            return bResult;
        }
        /// <summary>
        /// Builds the single expected-message entry that waitforvalidMsgs watches for, with the
        /// operator texts for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessage = new List<StatusMessageElement>();
            StatusMessageElement ChargePumpdata = new StatusMessageElement(MsgType.WirelessPowerIDPacketMSB, false, 1);
            ChargePumpdata.strReceivedExpData = "Tester sent WPID/hi data packet.";
            ChargePumpdata.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            StatusMessage.Add(ChargePumpdata);
            return new StatusMessage(StatusMessage, 1);
        }
        #endregion 
    }
}
