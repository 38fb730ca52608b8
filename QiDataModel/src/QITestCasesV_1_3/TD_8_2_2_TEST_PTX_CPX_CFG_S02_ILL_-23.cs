using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// <para>DESCRIPTION</para>
    /// <para>TEST CASE: TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-23</para>  
    /// <para>APPLICABILITY: ILL_-23</para>  
    /// </summary>

    // Class declaration

    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_023 : iTestCase
    {
        #region VARIABLES

        //local
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Overwritten on every execution by UpdatePayload, so its initial empty value is never
        /// sent.
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion

        #region PROPERTIES

        // Test Case Description

        public TestCaseDetails testCase
        {
            // Get the local variable
            get
            {
                return testObj;
            }
            // Set the local variable
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            // Get the local variable
            get
            {
                return m_ObjComm;
            }
            // Set the local variable
            set
            {
                m_ObjComm = value;
            }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor class that is used to declare the objects
        /// </summary>

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_023()
        {
            //local
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            // Created empty here so that ValidateTest can test Count without a null check, unless
            // a caller replaces it through the setter.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS

        #region Pseudo code for Test Execution
        /*
         *  Step 1: Wait for QI Phase, Start_Service = TestID
         *  Step 2: Wait for QI handshake phase
         *  Step 3: Enable Test_Coil driver, initialize the driver
         *  Step 4: Transmit predefined_next_packet, 
         *  Step 5: Monitor FWM updates
         *  Step 6: Get Updated_Msgs
         *  Step 7: Post Process the results
         *  Step 8: Wait for next Handshake
         */
        #endregion

        /// <summary>
        /// Function for Executing the logic for the test
        /// </summary>
        /// <returns>
        /// False - Success( No communication errors) 
        /// True - Fail (Communication Errors)
        /// </returns>
        public bool ExecuteTestcase()
        {
            //local
            bool returnstatus = false;

            //Step 1
            ObjComm.Start_Service(testCase.TestId, null, false);

            //Step 2
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is built for the ADT/3o type byte, and msg puts that type byte
                // first, followed by the payload. The tester sends the bytes in this order, so the
                // header must come before the payload.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_3o);
                List<byte> msg = new List<byte>() { (byte)MsgType.ADT_3o };
                msg.AddRange(payload);

                // Sends the prepared packet through the test coil driver of the TPR_MP1 coil. The
                // next calls then drive the user through the detach and attach steps.
                ObjComm.StartTestCase_V_1_3( (int)eFWenabledrivers.Testcoil_Driver, CoilType.TPR_MP1, SectionID.Tester, false, true, msg);
                // The user detaches, and there is a 500 ms pause before attach. This gives the
                // charger a fresh session in which the queued packet is sent.
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.TPR_MP1, true);
                ObjComm.WaitFor(500, null, false);


                //Step 3 : Monitor FWM update 
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.TPR_MP1);
                // Waits up to one minute for the status messages from AddStatusMsgs. The leading
                // 10 and the current FWM update count are passed through as the wait settings.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //step 4: get fwm updated messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP1));
            }

            //Step 5 
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return returnstatus;
        }

        /// <summary>
        /// Validates the captured messages and updates the test result
        /// </summary>
        /// <returns>
        /// True-  Success
        /// False-Failure (Communication Errors)
        /// </returns>
        public bool ValidateTest()
        {
            //local
            bool returnstatus = false;
            // In manual mode the result is left unchanged and false is returned without looking at
            // any capture.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is validated. The step results are added to
                    // TestResultObject through qITest.
                    returnstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The aggregate result is written back through UpdateTestResult after the
                    // child steps have been added, so the stored result reflects those steps.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list means execution was skipped or captured nothing. This
                    // is reported as a system error, not as a device failure.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnstatus;
        }

        ///<Summary>
        /// TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-23
        /// <param name="qITest">QITestResult Obj for storing the results</param>
        /// <param name="qIvalidationhelper"> iWMID filtered updates for the execution step</param>
        ///</Summary>
        ///  <returns>
        ///  False - Success ( No communication Errors )
        ///  True - Abort ( Communication Error)
        ///  </returns>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            //local
            bool returnstatus = false;

            try
            {
                // step 1 Create instance b'cos /if Unexpected packet is received
                QITestResult test_step_1 = new QITestResult("TD_8_2_2 : Verify ADT 3 Odd packet", 1);
                QITestResult test_step_2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double Tterminate = 0;

                //Step 1: Verify Start : ADT/3 Packet
                QIPhaseControl phase_1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Data_transfer, 0, 0, MsgType.FWM_WMID);
                if (phase_1 != null)
                {
                    QIMsg pkt_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_1, MsgType.ADT_3o, 0);
                    if (pkt_1 != null)
                    {
                        #region Test_1
                        // Map Test_Result_Engine
                        ModuleHelper.Map_TestResult_Index_Timing(test_step_1, pkt_1.GlobalPktIndex, pkt_1.dStartTime, pkt_1.dStopTime);
                        test_step_1.UpdateTestResult(TestResult.PASS);
                        test_step_1.UpdateTestDesc($"Tester sent ADT/3o packet at { ModuleHelper.FormatTime(pkt_1.dStartTime, Units.Microseconds) }");
                        qITest.AddTest(test_step_1);
                        #endregion

                        #region Test_2
                        // Grab Phase 7
                        QIPhaseControl phase_2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation_Termination, phase_1.index, 1, MsgType.FWM_WMID);
                        if (phase_2 != null)
                        {
                            // Get FWM : Status of Data Transfer
                            QIMsg pkt_txpwr_f1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_2, MsgType.FWM_TerminateData, 1);
                            // pkt_1 is passed as the time reference, so T_terminate is measured
                            // from the injected packet to the FWM_TerminateData packet in the
                            // termination phase. That helper writes the verdict into test_step_2.
                            ObjComm.objhelper.GetT_terminate(test_step_2, pkt_txpwr_f1, pkt_1);
                            qITest.AddTest(test_step_2);
                        }
                        else
                        {
                            #region Step 3
                            // No termination phase after the injected packet is treated as the
                            // charger not ending power transfer. The step is a FAIL_CRITICAL for
                            // the device, not a setup SysErr.
                            test_step_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test_step_2.UpdateTestResult(TestResult.FAIL_CRITICAL);
                            qITest.AddTest(test_step_2);
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region Test_1
                        // A missing injected packet is blamed on the setup (SysErr), not on the
                        // charger, because the charger cannot be judged without a stimulus.
                        test_step_1.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                        test_step_1.UpdateTestDesc($"Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(test_step_1);
                        #endregion
                    }
                }
                else
                {
                    // Unexpexted Packet/Packets were received validate the packets
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test_step_1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_3o));
                    qITest.AddTest(test_step_1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. Steps already added to qITest stay, the remaining
                // steps are skipped, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FIT, $"{testCase.TestId} --> ValidateTest(){ex}");
            }
            return returnstatus;
        }

        /// <summary>
        /// Builds the single status entry watched while waiting. The first text is shown once an
        /// ADT/3o packet is seen; the second prompts the user to adjust the coil until it is.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement TDtext = new StatusMessageElement(MsgType.ADT_3o, false, 1, MsgDecodedEnum.msg_decoded_enum_124);
            TDtext.strReceivedExpData = "Tester sent ADT/3o data packet.";
            TDtext.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            status.Add(TDtext);
            return new StatusMessage(status);
        }
      

        #endregion

    }

    /// <summary>
    /// <para>DESCRIPTION</para>
    /// <para>TEST CASE: TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-22</para>  
    /// <para>APPLICABILITY: ILL_-22</para>  
    /// </summary>

    // Class declaration

    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_022 : iTestCase
    {
        #region VARIABLES

        //local
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        List<byte> payload = new List<byte>();
        #endregion

        #region PROPERTIES

        // Test Case Description

        public TestCaseDetails testCase
        {
            // Get the local variable
            get
            {
                return testObj;
            }
            // Set the local variable
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            // Get the local variable
            get
            {
                return m_ObjComm;
            }
            // Set the local variable
            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor class that is used to declare the objects
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_022()
        {
            //local
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS

        #region Pseudo code for Test Execution
        /*
         *  Step 1: Wait for QI Phase, Start_Service = TestID
         *  Step 2: Wait for QI handshake phase
         *  Step 3: Enable Test_Coil driver, initialize the driver
         *  Step 4: Transmit predefined_next_packet, 
         *  Step 5: Monitor FWM updates
         *  Step 6: Get Updated_Msgs
         *  Step 7: Post Process the results
         *  Step 8: Wait for next Handshake
         */
        #endregion


        /// <summary>
        /// Function for Executing the logic for the test
        /// </summary>
        /// <returns>
        /// False - Success( No communication errors) 
        /// True - Fail (Communication Errors)
        /// </returns>
        public bool ExecuteTestcase()
        {
            //local
            bool returnstatus = false;

            //Step 1
            ObjComm.Start_Service(testCase.TestId, null, false);

            //Step 2
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Step 1
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_3e);
                List<byte> msg = new List<byte>() { (byte)MsgType.ADT_3e };
                msg.AddRange(payload);

                ObjComm.StartTestCase_V_1_3( (int)eFWenabledrivers.Testcoil_Driver, CoilType.TPR_MP1, SectionID.Tester, false, true, msg);
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.TPR_MP1, true);
                ObjComm.WaitFor(500, null, false);


                //Step 3 : Monitor FWM update 
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.TPR_MP1);
                // Waits up to one minute for the ADT/3e status entry. Capture only starts once the
                // user has reattached the device.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs());
                //step 4: get fwm updated messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE, CoilType.TPR_MP1));
            }

            //Step 5 
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return returnstatus;
        }

        /// <summary>
        /// Validates the captured messages and updates the test result
        /// </summary>
        /// <returns>
        /// True-  Success
        /// False-Failure (Communication Errors)
        /// </returns>
        public bool ValidateTest()
        {
            //local
            bool returnstatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only the first capture. Repeated executions on one instance append
                    // further captures that are not read.
                    returnstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when nothing was captured, which also covers an unselected case.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnstatus;
        }

        ///<Summary>
        /// TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-22
        /// <param name="qITest">QITestResult Obj for storing the results</param>
        /// <param name="qIvalidationhelper"> iWMID filtered updates for the execution step</param>
        ///</Summary>
        ///  <returns>
        ///  False - Success ( No communication Errors )
        ///  True - Abort ( Communication Error)
        ///  </returns>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            //local
            bool returnstatus = false;

            try
            {
                // step 1 Create instance b'cos /if Unexpected packet is received
                QITestResult test_step_1 = new QITestResult("TD_8_2_2 : Verify ADT 3 Even packet", 1);
                QITestResult test_step_2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double Tterminate = 0;

                //Step 1: Verify Start : ADT/3 Packet
                QIPhaseControl phase_1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Data_transfer, 0, 0, MsgType.FWM_WMID);
                if (phase_1 != null)
                {
                    QIMsg pkt_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_1, MsgType.ADT_3e, 0);
                    if (pkt_1 != null)
                    {
                        #region Test_1
                        // Map Test_Result_Engine
                        ModuleHelper.Map_TestResult_Index_Timing(test_step_1, pkt_1.GlobalPktIndex, pkt_1.dStartTime, pkt_1.dStopTime);
                        test_step_1.UpdateTestResult(TestResult.PASS);
                        test_step_1.UpdateTestDesc($"Tester sent ADT/3e packet at { ModuleHelper.FormatTime(pkt_1.dStartTime, Units.Microseconds) }");
                        qITest.AddTest(test_step_1);
                        #endregion

                        #region Test_2
                        // Grab Phase 7
                        QIPhaseControl phase_2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation_Termination, phase_1.index, 1, MsgType.FWM_WMID);
                        if (phase_2 != null)
                        {
                            // Get FWM : Status of Data Transfer
                            QIMsg pkt_txpwr_f1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_2, MsgType.FWM_TerminateData, 1);
                            // Measures from the ADT/3e packet to FWM_TerminateData. The helper
                            // sets the step result.
                            ObjComm.objhelper.GetT_terminate(test_step_2, pkt_txpwr_f1, pkt_1);
                            qITest.AddTest(test_step_2);
                        }
                        else
                        {
                            #region Step 3
                            // Without a termination phase the charger is taken to have kept power
                            // on, and this is a critical device failure.
                            test_step_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test_step_2.UpdateTestResult(TestResult.FAIL_CRITICAL);
                            qITest.AddTest(test_step_2);
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region Test_1
                        // No ADT/3e packet in the phase is a setup error, and step 2 is not added
                        // in this branch.
                        test_step_1.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                        test_step_1.UpdateTestDesc($"Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(test_step_1);
                        #endregion
                    }
                }
                else
                {
                    // Unexpexted Packet/Packets were received validate the packets
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test_step_1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_3e));
                    qITest.AddTest(test_step_1);
                }
            }
            catch (Exception ex)
            {

                // Logged only. Steps already added remain, and the return value stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FIT, $"{testCase.TestId} --> ValidateTest(){ex}");

            }

            return returnstatus;
        }

        /// <summary>
        /// Status entry for ADT/3e. The two texts tell the user whether the packet has been seen
        /// yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement TDtext = new StatusMessageElement(MsgType.ADT_3e, false, 1, MsgDecodedEnum.msg_decoded_enum_124);
            TDtext.strReceivedExpData = "Tester sent ADT/3e data packet.";
            TDtext.strNotreceivedExpData = "Tester yet to send ADT/3e data packet, please adjust the coil!";
            status.Add(TDtext);
            return new StatusMessage(status);
        }

        #endregion

    }

    /// <summary>
    /// <para>DESCRIPTION</para>
    /// <para>TEST CASE: TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-21</para>  
    /// <para>APPLICABILITY: ILL_-21</para>  
    /// </summary>

    // Class declaration

    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_021 : iTestCase
    {
        #region VARIABLES

        //local
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region PROPERTIES

        // Test Case Description

        public TestCaseDetails testCase
        {
            // Get the local variable
            get
            {
                return testObj;
            }
            // Set the local variable
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            // Get the local variable
            get
            {
                return m_ObjComm;
            }
            // Set the local variable
            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor class that is used to declare the objects
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_021()
        {
            //local
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS

        #region Pseudo code for Test Execution
        /*
         *  Step 1: Wait for QI Phase, Start_Service = TestID
         *  Step 2: Wait for QI handshake phase
         *  Step 3: Enable Test_Coil driver, initialize the driver
         *  Step 4: Transmit predefined_next_packet, 
         *  Step 5: Monitor FWM updates
         *  Step 6: Get Updated_Msgs
         *  Step 7: Post Process the results
         *  Step 8: Wait for next Handshake
         */
        #endregion

        /// <summary>
        /// Function for Executing the logic for the test
        /// </summary>
        /// <returns>
        /// False - Success( No communication errors) 
        /// True - Fail (Communication Errors)
        /// </returns>
        public bool ExecuteTestcase()
        {
            //local
            bool returnstatus = false;

            //Step 1
            ObjComm.Start_Service(testCase.TestId, null, false);

            //Step 2
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msg = new List<byte>();
                // The packet bytes come from the Illegal_RP entry, decoded for V_1_3. No payload
                // field is kept in this class. The -1 is passed through unchanged.
                msg=ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP, -1);
                // The decoded bytes are sent as they are, with no separate type byte added in
                // front, unlike the ADT and Prop cases.
                ObjComm.StartTestCase_V_1_3( (int)eFWenabledrivers.Testcoil_Driver, CoilType.TPR_MP1, SectionID.Tester, false, true, msg);
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.TPR_MP1, true);
                ObjComm.WaitFor(500, null, false);


                //Step 3 : Monitor FWM update 
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.TPR_MP1);
                // Waits up to one minute for the RP status entry after reattach.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //step 4: get fwm updated messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP1));
            }

            //Step 5 
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return returnstatus;
        }

        /// <summary>
        /// Validates the captured messages and updates the test result
        /// </summary>
        /// <returns>
        /// True-  Success
        /// False-Failure (Communication Errors)
        /// </returns>
        public bool ValidateTest()
        {
            //local
            bool returnstatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked.
                    returnstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list is reported as a system error.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnstatus;
        }

        ///<Summary>
        /// TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-21
        /// <param name="qITest">QITestResult Obj for storing the results</param>
        /// <param name="qIvalidationhelper"> iWMID filtered updates for the execution step</param>
        ///</Summary>
        ///  <returns>
        ///  False - Success ( No communication Errors )
        ///  True - Abort ( Communication Error)
        ///  </returns>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            //local
            bool returnstatus = false;

            try
            {
                // step 1 Create instance b'cos /if Unexpected packet is received
                QITestResult test_step_1 = new QITestResult("TD_8_2_2 : Verify RP packet", 1);
                QITestResult test_step_2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double Tterminate = 0;

                //Step 1: Verify Start : RP Packet
                QIPhaseControl phase_1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Data_transfer, 0, 0, MsgType.FWM_WMID);
                if (phase_1 != null)
                {
                    // The third argument 0 selects the first RP packet in the phase.
                    QIMsg pkt_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_1, MsgType.ReceivedPower, 0);
                    if (pkt_1 != null)
                    {
                        #region Test_1
                        // Map Test_Result_Engine
                        ModuleHelper.Map_TestResult_Index_Timing(test_step_1, pkt_1.GlobalPktIndex, pkt_1.dStartTime, pkt_1.dStopTime);
                        QIMsgElement dcFactor = ObjComm.objhelper.GetQIdecodedElement(pkt_1.iMsgElements, MsgDecodedEnum.msg_decoded_enum_013);
                        // ParamValue is read without a null check, so if no element with this
                        // decoded id is found the exception goes to the catch below, and neither
                        // step 1 nor step 2 is added to qITest.
                        if (dcFactor.ParamValue == 29795)
                        {
                            test_step_1.UpdateTestResult(TestResult.PASS);
                            test_step_1.UpdateTestDesc($"Tester sent RP data packet at { ModuleHelper.FormatTime(pkt_1.dStartTime, Units.Microseconds) }");
                            qITest.AddTest(test_step_1);
                        }
                        else
                        {
                            test_step_1.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                            test_step_1.UpdateTestDesc($"Tester unable to send desired RP data packet.");
                            qITest.AddTest(test_step_1);
                        }
                        #endregion

                        #region Test_2
                        // Grab Phase 7
                        QIPhaseControl phase_2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation_Termination, phase_1.index, 1, MsgType.FWM_WMID);
                        if (phase_2 != null)
                        {
                            // Get FWM : Status of Data Transfer
                            QIMsg pkt_txpwr_f1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_2, MsgType.FWM_TerminateData, 1);
                            // The RP packet is the start time for T_terminate.
                            ObjComm.objhelper.GetT_terminate(test_step_2, pkt_txpwr_f1, pkt_1);
                            qITest.AddTest(test_step_2);
                        }
                        else
                        {
                            #region Step 3
                            // A missing termination phase is a critical device failure.
                            test_step_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test_step_2.UpdateTestResult(TestResult.FAIL_CRITICAL);
                            qITest.AddTest(test_step_2);
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region Test_1
                        // A missing RP packet is a setup error, and no timing step is added.
                        test_step_1.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                        test_step_1.UpdateTestDesc($"Tester failed to send RP packet,Verify the setup and rerun");
                        qITest.AddTest(test_step_1);
                        #endregion
                    }
                }
                else
                {
                    // Unexpexted Packet/Packets were received validate the packets
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test_step_1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                    qITest.AddTest(test_step_1);
                }

            }
            catch (Exception ex) 
            {
                // Logged only. This also catches the case where the decoded element checked above
                // is null.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FIT, $"{testCase.TestId} --> ValidateTest(){ex}");
            }

            return returnstatus;
        }

        /// <summary>
        /// Status entry for RP, used while waiting for the capture.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement TDtext = new StatusMessageElement(MsgType.ReceivedPower, false, 1, MsgDecodedEnum.msg_decoded_enum_124);
            TDtext.strReceivedExpData = "Tester sent RP data packet.";
            TDtext.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            status.Add(TDtext);
            return new StatusMessage(status);
        }

        #endregion

    }

    /// <summary>
    /// <para>DESCRIPTION</para>
    /// <para>TEST CASE: TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-19</para>  
    /// <para>APPLICABILITY: ILL_-19</para>  
    /// </summary>

    // Class declaration

    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_019 : iTestCase
    {
        #region VARIABLES

        //local
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        List<byte> payload = new List<byte>();
        #endregion

        #region PROPERTIES

        // Test Case Description

        public TestCaseDetails testCase
        {
            // Get the local variable
            get
            {
                return testObj;
            }
            // Set the local variable
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            // Get the local variable
            get
            {
                return m_ObjComm;
            }
            // Set the local variable
            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor class that is used to declare the objects
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_019()
        {
            //local
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS

        #region Pseudo code for Test Execution
        /*
         *  Step 1: Wait for QI Phase, Start_Service = TestID
         *  Step 2: Wait for QI handshake phase
         *  Step 3: Enable Test_Coil driver, initialize the driver
         *  Step 4: Transmit predefined_next_packet, 
         *  Step 5: Monitor FWM updates
         *  Step 6: Get Updated_Msgs
         *  Step 7: Post Process the results
         *  Step 8: Wait for next Handshake
         */
        #endregion


        /// <summary>
        /// Function for Executing the logic for the test
        /// </summary>
        /// <returns>
        /// False - Success( No communication errors) 
        /// True - Fail (Communication Errors)
        /// </returns>
        public bool ExecuteTestcase()
        {
            //local
            bool returnstatus = false;

            //Step 1
            ObjComm.Start_Service(testCase.TestId, null, false);

            //Step 2
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Step 1
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.Proprietary_2e);
                List<byte> msg = new List<byte>() { (byte)MsgType.Proprietary_2e };
                msg.AddRange(payload);

                ObjComm.StartTestCase_V_1_3( (int)eFWenabledrivers.Testcoil_Driver, CoilType.TPR_MP1, SectionID.Tester, false, true, msg);
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.TPR_MP1, true);
                // A 500 ms pause between detach and attach so that a new session starts with the
                // queued packet.
                ObjComm.WaitFor(500, null, false);


                //Step 3 : Monitor FWM update 
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.TPR_MP1);
                // Waits up to one minute for the Prop/2e status entry.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //step 4: get fwm updated messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP1));
            }

            //Step 5 
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return returnstatus;
        }

        /// <summary>
        /// Validates the captured messages and updates the test result
        /// </summary>
        /// <returns>
        /// True-  Success
        /// False-Failure (Communication Errors)
        /// </returns>
        public bool ValidateTest()
        {
            //local
            bool returnstatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only entry [0] is validated.
                    returnstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list is reported as a system error.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnstatus;
        }

        ///<Summary>
        /// TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_-19
        /// <param name="qITest">QITestResult Obj for storing the results</param>
        /// <param name="qIvalidationhelper"> iWMID filtered updates for the execution step</param>
        ///</Summary>
        ///  <returns>
        ///  False - Success ( No communication Errors )
        ///  True - Abort ( Communication Error)
        ///  </returns>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            //local
            bool returnstatus = false;

            try
            {
                // step 1 Create instance b'cos /if Unexpected packet is received
                QITestResult test_step_1 = new QITestResult("TD_8_2_2 : Verify Proprietary 2 Even packet", 1);
                QITestResult test_step_2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double Tterminate = 0;

                //Step 1: Verify Start : Prop/2e Packet
                QIPhaseControl phase_1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.FWM_WMID);
                if (phase_1 != null)
                {
                    // The first Prop/2e packet within the Power_Transfer phase.
                    QIMsg pkt_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_1, MsgType.Proprietary_2e, 0);
                    if (pkt_1 != null)
                    {
                        #region Test_1
                        // Map Test_Result_Engine
                        ModuleHelper.Map_TestResult_Index_Timing(test_step_1, pkt_1.GlobalPktIndex, pkt_1.dStartTime, pkt_1.dStopTime);
                        test_step_1.UpdateTestResult(TestResult.PASS);
                        test_step_1.UpdateTestDesc($"Tester sent Prop/2e packet at { ModuleHelper.FormatTime(pkt_1.dStartTime, Units.Microseconds) }");
                        qITest.AddTest(test_step_1);
                        #endregion

                        #region Test_2
                        // Grab Phase 7
                        QIPhaseControl phase_2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation_Termination, phase_1.index, 1, MsgType.FWM_WMID);
                        if (phase_2 != null)
                        {
                            // Get FWM : Status of Data Transfer
                            QIMsg pkt_txpwr_f1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_2, MsgType.FWM_TerminateData, 1);
                            // Time is measured from the Prop/2e packet to FWM_TerminateData.
                            ObjComm.objhelper.GetT_terminate(test_step_2, pkt_txpwr_f1, pkt_1);
                            qITest.AddTest(test_step_2);
                        }
                        else
                        {
                            #region Step 3
                            // No termination phase means a critical device failure.
                            test_step_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test_step_2.UpdateTestResult(TestResult.FAIL_CRITICAL);
                            qITest.AddTest(test_step_2);
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region Test_1
                        // A missing Prop/2e packet is a setup error, and no timing step is added.
                        test_step_1.UpdateTestResult(TestResult.FAIL_CRITICAL_SysErr);
                        test_step_1.UpdateTestDesc($"Tester failed to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(test_step_1);
                        #endregion
                    }
                }
                else
                {
                    // Unexpexted Packet/Packets were received validate the packets
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test_step_1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.Proprietary_2e));
                    qITest.AddTest(test_step_1);
                }

            }
            catch (Exception ex)
            {

                // Logged only. Steps already added are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FIT, $"{testCase.TestId} --> ValidateTest(){ex}");

            }

            return returnstatus;
        }

        /// <summary>
        /// Status entry for Prop/2e, shown to the user while waiting for the packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement TDtext = new StatusMessageElement(MsgType.Proprietary_2e, false, 1, MsgDecodedEnum.msg_decoded_enum_124);
            TDtext.strReceivedExpData = "Tester sent Prop/2e data packet.";
            TDtext.strNotreceivedExpData = "Tester yet to send Prop/2e data packet, please adjust the coil!";
            status.Add(TDtext);
            return new StatusMessage(status);
        }
        #endregion
    }
}
