/*
 * Four test cases for the configuration section each make the tester send one kind of packet on
 * the HFAI coil, capture the exchange, and then grade how the unit under test reacted.
 * ExecuteTestcase starts the tester service, builds a payload, starts the test and prompts the
 * operator to adjust and then move the coil. It then waits for the messages listed by
 * AddStatusMsgs and stores what was captured as a QIvalidationhelper in qIvalidationhelpers.
 * ValidateTest() must run after that, because it reads the first stored helper and hands it to the
 * two-argument ValidateTest. That overload finds phases and packets through ObjComm.objhelper and
 * adds numbered sub-results to the test's QITestResult: the packet check, the Ext bit check and
 * the T_terminate timing.
 */
using AppFrameWork;

using TeldeVio;

using QiDataModel.QITestCases;

using System;

using System.Collections.Generic;





namespace QiDataModel.QITestCasesV_1_3

{
    /// <summary>
    /// Sends the payload that EnumDecodeV_1_3 returns for Illegal_CFG_BP and grades the
    /// Configuration packet found inside a Configuration-type phase; if that phase is missing,
    /// grading goes to ValidateIllegalPacketsTermination_CFG instead.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_028 : iTestCase
    {

        #region .....................

        /// <summary>
        /// Tester connection taken from GetTesterCommCfgObject(false) in the constructor; every
        /// execute and validate step, and every phase or packet lookup through objhelper, goes
        /// through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Not set by the constructor, so it must be assigned before ExecuteTestcase or
        /// ValidateTest runs; both read TestId and TestResultObject from it and would throw on a
        /// null here.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Captured message sets, one appended per selected run and never cleared in this class;
        /// the constructor starts it empty and ValidateTest() reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {

            get { return testObj; }

            set { testObj = value; }

        }



        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion.......Public_Functions................



        #region ................Constructor...............

        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_028()

        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        #endregion............................ Constructor.................



        #region .........TestCase execute Function............

        /// <summary>
        /// Drives one capture run; nothing is graded here, so ValidateTest() has to be called
        /// afterwards to turn the stored messages into results.
        /// </summary>
        public bool ExecuteTestcase()

        {

            bool Executiondone = false;
            // The service is started before the selection check and stopped after it with the same
            // TestId string, so an unselected test still starts and stops it.
            ObjComm.Start_Service(testCase.TestId.ToString());
           
            // Only a selected test drives the tester; when it is not selected no helper is stored,
            // and ValidateTest() later reports FailedToExecute.
            if ((bool)testCase.TestResultObject.m_IsSelected)
            {

                List<byte> PayLoad = new List<byte>();
                // The empty list created on the line above is replaced by the list EnumDecodeV_1_3
                // returns, so that list is the payload the tester sends.
                PayLoad = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CFG_BP, -1);
                // The arguments 6, SectionID.Configuration, the HFAI coil and the three boolean
                // flags are the same in all four test cases here; only the payload differs.
                ObjComm.StartTestCase_V_1_3(6, CoilType.HFAI, SectionID.Configuration, false, true, PayLoad, false);
                // The operator prompts follow a fixed order: adjust the coil, pause through
                // WaitFor(500), then the vertical movement.
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.HFAI, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VerticalMovement, CoilType.HFAI, true, true);
                // The wait gets the one-minute value from QITimingParameters, the current
                // iFWmsupdateCount and the list from AddStatusMsgs, which names the Configuration
                // packet as the message expected from the tester.
                ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());               
                // Whatever Getupdatedmsgs returns is stored even when the wait ended without the
                // packet, so a missing packet is judged later in ValidateTest and not here.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.HFAI));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return Executiondone;
        }

        #endregion......TestCase execute Function............



        #region ......TestCase Validate Function...............

        /// <summary>
        /// Grades the first captured set into the test's own TestResultObject; in manual mode the
        /// whole block is skipped, the result object is left untouched and the method returns
        /// false.
        /// </summary>
        public bool ValidateTest()

        {

            bool retValue = false;


            if (!ModuleHelper.IsManualMode)
            {

                // An empty list means no selected run of ExecuteTestcase reached the point of
                // storing messages, so the test is marked FailedToExecute with a re-run hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its sub-results, the object's current
                    // TestResult is passed back through UpdateTestResult, the same method the
                    // failure branch uses to set the overall value.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FailedToExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retValue;
        }


        /// <summary>
        /// Validate Function for Validation Engine.
        /// Take 2 parameters, QITestResult in which TestCase to validate should be added
        /// and Validation package on which Test needs to be done
        /// </summary>
        /// <param name="qITest">QIT est result wher test needs to be added</param>
        /// <param name="qIvalidationhelper">Validation package</param>
        /// <returns>true/false based on the test executed</returns>

        #region...........Validate Tests......................

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)

        {

            bool status = false;


            try
            {

                // The second constructor argument numbers the three sub-results 1 to 3, which is
                // also the order they are added to qITest on the full success path.
                QITestResult _ValidateResult = new QITestResult("TD_8_2_6 : Verify Configuration packet", 1);
                QITestResult _ValidateReerTFBitResult = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult _IDReturnTime = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dIDReturnTime = 0.00;



                // Searches the captured phases from 0 for a Configuration-type phase, passing 2
                // and POWER_TRANSFER; a null here skips the packet checks and sends grading to the
                // termination check below.
                QIPhaseControl PowerTransferPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 2, MsgType.POWER_TRANSFER);
                if (PowerTransferPhase != null)
                {
                    // The first Configuration packet in that phase is the tester's packet; its
                    // global index and start and stop times are attached to sub-result 1, which is
                    // marked PASS with the formatted start time.
                    QIMsg PowerTransferMsgs = ObjComm.objhelper.GetExpectedPacketfromPhase(PowerTransferPhase, MsgType.Configuration, 1);
                    if (PowerTransferMsgs != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(_ValidateResult, PowerTransferMsgs.GlobalPktIndex, PowerTransferMsgs.dStartTime, PowerTransferMsgs.dStopTime);
                        _ValidateResult.UpdateTestResult(TestResult.PASS);
                        _ValidateResult.UpdateTestDesc("Tester sent CFG data packet at " + ModuleHelper.FormatTime(PowerTransferMsgs.dStartTime));
                        qITest.AddTest(_ValidateResult);

                        // The identification packet of the same phase is passed to
                        // VerifyIdentificationPacket for sub-result 2 without a null check, so a
                        // missing packet is left to that method to report.
                        QIMsg _idpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PowerTransferPhase, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(_ValidateReerTFBitResult, _idpacket);
                        qITest.AddTest(_ValidateReerTFBitResult);
                        // The detach search is given this phase's index, which ties it to the
                        // phase just graded, and looks for POWER_TRANSFER with argument 1.
                        QIPhaseControl DetachPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, PowerTransferPhase.index, 1, MsgType.POWER_TRANSFER);
                        if(DetachPhase != null)
                        {
                           QIMsg ReceivedPwPkt= ObjComm.objhelper.GetExpectedPacketfromPhase(DetachPhase, MsgType.EXTENDED_3, 1);
                            // GetT_terminate fills sub-result 3 from the EXTENDED_3 packet of the
                            // detach phase and the tester's Configuration packet; the EXTENDED_3
                            // lookup result is passed on without a null check.
                            ObjComm.objhelper.GetT_terminate(_IDReturnTime, ReceivedPwPkt,PowerTransferMsgs);
                            qITest.AddTest(_IDReturnTime);
                        }
                        else
                        {
                            // With no detach phase there is nothing to time, so sub-result 3 is
                            // recorded as FAIL with a fixed text.
                            _IDReturnTime.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            _IDReturnTime.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(_IDReturnTime);
                        }
                    }
                    else
                    {
                        // The phase exists but holds no Configuration packet: only sub-result 1 is
                        // added, as FailedToExecute, and the Ext bit and timing checks are
                        // skipped.
                        _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                        _ValidateResult.UpdateTestDesc("Tester unable to send CFG packet, Verify the setup and rerun");
                        qITest.AddTest(_ValidateResult);
                    }
                }
                else
                {
                    // Without the phase, all grading is done by
                    // ValidateIllegalPacketsTermination_CFG, given the captured helper and the
                    // Configuration packet length from GetMsgLengthfromEnum cast to int; only
                    // sub-result 1 is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(_ValidateResult, qIvalidationhelper,(int)AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.Configuration));
                    qITest.AddTest(_ValidateResult);
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with the TestId and not rethrown; sub-results added
                // before it stay in qITest, and the method still returns status.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return status;
        }

        #endregion.......Validate Tests......................

        #endregion ........TestCase Validate Function...............


        #region Status Panel Messages
        /// <summary>
        /// Builds the single expected-message entry for waitforvalidMsgs: a Configuration packet,
        /// with one text for when it has arrived and one for when it has not yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstSmgs = new List<StatusMessageElement>();

            StatusMessageElement _msg_SS_PROP = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.ReceivedExptdContent);
            _msg_SS_PROP.strReceivedExpData = "Tester sent Configuration data packet.";
            _msg_SS_PROP.strNotreceivedExpData = "Tester yet to send Configuration data packet, please adjust the coil!";
            _lstSmgs.Add(_msg_SS_PROP);
            return new StatusMessage(_lstSmgs, 1);
        }

        #endregion
    }


    /// <summary>
    /// Sends a payload that starts with 0x47 and grades a CFGANDADPT packet, which it looks for in
    /// a CFG phase searched from the index of a Configuration-type phase that must also exist.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_026 : iTestCase
    {

        #region .....................

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {

            get { return testObj; }

            set { testObj = value; }

        }



        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion.......Public_Functions................



        #region ................Constructor...............

        /// <summary>
        /// Holds the body bytes from UpdatePayload; ExecuteTestcase overwrites it on each run
        /// before copying it behind the leading byte.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_026()

        {
            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        #endregion............................ Constructor.................



        #region .........TestCase execute Function............

        public bool ExecuteTestcase()

        {

            bool Executiondone = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if ((bool)testCase.TestResultObject.m_IsSelected)
            {

               
                // UpdatePayload(71) supplies the body; 0x47 equals that same 71, and AddRange puts
                // the body after it, so a body of n bytes gives an n+1 byte payload with 0x47
                // first.
                payload = ObjComm.objhelper.UpdatePayload(71);
                List<byte> PayLoad = new List<byte>() { 0x47 };
                PayLoad.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.HFAI, SectionID.Configuration, false, true, PayLoad, false);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.HFAI, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VerticalMovement, CoilType.HFAI, true, true);
                ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.HFAI));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return Executiondone;
        }

        #endregion......TestCase execute Function............



        #region ......TestCase Validate Function...............

        /// <summary>
        /// Runs the same way as in the other cases: nothing happens in manual mode, an empty
        /// capture list gives FailedToExecute, and otherwise the first set is graded and its result
        /// applied again.
        /// </summary>
        public bool ValidateTest()

        {

            bool retValue = false;


            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FailedToExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retValue;
        }


        /// <summary>
        /// Validate Function for Validation Engine.
        /// Take 2 parameters, QITestResult in which TestCase to validate should be added
        /// and Validation package on which Test needs to be done
        /// </summary>
        /// <param name="qITest">QIT est result wher test needs to be added</param>
        /// <param name="qIvalidationhelper">Validation package</param>
        /// <returns>true/false based on the test executed</returns>

        #region...........Validate Tests......................

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)

        {

            bool status = false;


            try
            {

                QITestResult _ValidateResult = new QITestResult("TD_8_2_6 : Verify ADT/4o packet", 1);
                QITestResult _ValidateReerTFBitResult = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult _IDReturnTime = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dIDReturnTime = 0.00;



                // The Configuration-type phase is searched with argument 1, not 2 as in ILL_028,
                // and here it must exist; without it the case is FailedToExecute and no
                // termination check runs.
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 1, MsgType.POWER_TRANSFER);


                if (configPhase != null)
                {
                    // The CFG phase search starts from the Configuration-type phase's index with
                    // CFGANDADPT as the message type; the absence of this phase is what sends
                    // grading to the termination check.
                    QIPhaseControl CFGPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG, configPhase.index, 1, MsgType.CFGANDADPT);
                    if (CFGPhase != null)
                    {
                        // The first CFGANDADPT packet in the CFG phase is the tester's packet; it
                        // supplies the index and timing for sub-result 1 and is later the
                        // reference for T_terminate.
                        QIMsg cfgpackets = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.CFGANDADPT, 1);
                        if (cfgpackets != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(_ValidateResult, cfgpackets.GlobalPktIndex, cfgpackets.dStartTime, cfgpackets.dStopTime);
                            _ValidateResult.UpdateTestResult(TestResult.PASS);
                            _ValidateResult.UpdateTestDesc("Tester sent ADT/4o data packet at " + ModuleHelper.FormatTime(cfgpackets.dStartTime));
                            qITest.AddTest(_ValidateResult);

                            // The identification packet comes from the Configuration-type phase,
                            // not from the CFG phase that held the tested packet.
                            QIMsg _idpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(_ValidateReerTFBitResult, _idpacket);
                            qITest.AddTest(_ValidateReerTFBitResult);
                            // Detach is searched from the CFG phase index, so the timing is tied
                            // to the phase holding the tested packet.
                            QIPhaseControl DetachPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, CFGPhase.index, 1, MsgType.POWER_TRANSFER);
                            if (DetachPhase != null)
                            {
                                QIMsg ReceivedPwPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(DetachPhase, MsgType.EXTENDED_3, 1);
                                ObjComm.objhelper.GetT_terminate(_IDReturnTime, ReceivedPwPkt, cfgpackets);
                                qITest.AddTest(_IDReturnTime);
                            }
                            else
                            {
                                _IDReturnTime.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                _IDReturnTime.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(_IDReturnTime);
                            }
                        }
                        else
                        {
                            // A CFG phase without a CFGANDADPT packet gives only sub-result 1 as
                            // FailedToExecute; the Ext bit and timing checks are not added.
                            _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                            _ValidateResult.UpdateTestDesc("Tester unable to send ADT/4o packet, Verify the setup and rerun");
                            qITest.AddTest(_ValidateResult);
                        }

                    }
                    else
                    {
                        // The termination check here gets the CFGANDADPT length from
                        // GetMsgLengthfromEnum, matching the packet this case sends.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(_ValidateResult, qIvalidationhelper, (int)AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.CFGANDADPT));
                        qITest.AddTest(_ValidateResult);
                    }
                }
                else
                {
                    _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                    _ValidateResult.UpdateTestDesc("BSUT unable to enter into configuration phase, Verify the setup and rerun");
                    qITest.AddTest(_ValidateResult);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged against the TestId and not rethrown, so any sub-results
                // already added to qITest stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return status;
        }

        #endregion.......Validate Tests......................

        #endregion ........TestCase Validate Function...............

        #region Status Panel Messages
        /// <summary>
        /// Expects one CFGANDADPT packet, the same type the validation searches for, so the wait
        /// and the grading look for the same message.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstSmgs = new List<StatusMessageElement>();

           
            StatusMessageElement _msg_SS_PROP = new StatusMessageElement(MsgType.CFGANDADPT, false, 1, MsgDecodedEnum.ReceivedExptdContent);
            _msg_SS_PROP.strReceivedExpData = "Tester sent ADT/4o data packet.";
            _msg_SS_PROP.strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!";
            _lstSmgs.Add(_msg_SS_PROP);
            return new StatusMessage(_lstSmgs, 1);
        }
        #endregion
    }

    
    /// <summary>
    /// Works like ILL_026 but with a leading byte of 0x46 and CFG_AND_ADAPT_RQST as both the CFG
    /// phase message type and the graded packet.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_025 : iTestCase
    {

        #region .....................

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {

            get { return testObj; }

            set { testObj = value; }

        }



        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion.......Public_Functions................



        #region ................Constructor...............

        /// <summary>
        /// Body bytes from UpdatePayload(70), replaced on each run before being copied behind the
        /// leading byte.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_025()

        {
            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        #endregion............................ Constructor.................



        #region .........TestCase execute Function............

        public bool ExecuteTestcase()

        {

            bool Executiondone = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if ((bool)testCase.TestResultObject.m_IsSelected)
            {
                
                // 0x46 equals the 70 passed to UpdatePayload; the body follows that one leading
                // byte in the payload sent to StartTestCase_V_1_3.
                payload = ObjComm.objhelper.UpdatePayload(70);
                List<byte> PayLoad = new List<byte>() { 0x46 };
                PayLoad.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.HFAI, SectionID.Configuration, false, true, PayLoad, false);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.HFAI, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VerticalMovement, CoilType.HFAI, true, true);
                ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.HFAI));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return Executiondone;
        }

        #endregion......TestCase execute Function............



        #region ......TestCase Validate Function...............

        /// <summary>
        /// Grades only the first stored capture; in manual mode neither the result nor its text is
        /// changed.
        /// </summary>
        public bool ValidateTest()

        {

            bool retValue = false;


            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FailedToExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retValue;
        }


        /// <summary>
        /// Validate Function for Validation Engine.
        /// Take 2 parameters, QITestResult in which TestCase to validate should be added
        /// and Validation package on which Test needs to be done
        /// </summary>
        /// <param name="qITest">QIT est result wher test needs to be added</param>
        /// <param name="qIvalidationhelper">Validation package</param>
        /// <returns>true/false based on the test executed</returns>

        #region...........Validate Tests......................

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)

        {


            bool status = false;


            try
            {

                QITestResult _ValidateResult = new QITestResult("TD_8_2_6 : Verify ADT/4e packet", 1);
                QITestResult _ValidateReerTFBitResult = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult _IDReturnTime = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dIDReturnTime = 0.00;



                // This Configuration-type phase must exist, otherwise the case ends as
                // FailedToExecute with a text about entering the configuration phase.
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 1, MsgType.POWER_TRANSFER);


                if (configPhase != null)
                {
                    // Searches from the Configuration-type phase index for a CFG phase carrying
                    // CFG_AND_ADAPT_RQST; if none is found, the termination check grades the run.
                    QIPhaseControl CFGPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG, configPhase.index, 1, MsgType.CFG_AND_ADAPT_RQST);
                    if (CFGPhase != null)
                    {
                        QIMsg cfgpackets = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.CFG_AND_ADAPT_RQST, 1);
                        if (cfgpackets != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(_ValidateResult, cfgpackets.GlobalPktIndex, cfgpackets.dStartTime, cfgpackets.dStopTime);
                            _ValidateResult.UpdateTestResult(TestResult.PASS);
                            _ValidateResult.UpdateTestDesc("Tester sent ADT/4e data packet at " + ModuleHelper.FormatTime(cfgpackets.dStartTime));
                            qITest.AddTest(_ValidateResult);

                            // The Ext bit check again reads the identification packet from the
                            // Configuration-type phase, while the timing below uses the
                            // CFG_AND_ADAPT_RQST packet.
                            QIMsg _idpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(_ValidateReerTFBitResult, _idpacket);
                            qITest.AddTest(_ValidateReerTFBitResult);

                            // Detach lookup starts at the CFG phase index; a missing detach phase
                            // gives a FAIL for sub-result 3 instead of a measured time.
                            QIPhaseControl DetachPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, CFGPhase.index, 1, MsgType.POWER_TRANSFER);
                            if (DetachPhase != null)
                            {
                                QIMsg ReceivedPwPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(DetachPhase, MsgType.EXTENDED_3, 1);
                                ObjComm.objhelper.GetT_terminate(_IDReturnTime, ReceivedPwPkt, cfgpackets);
                                qITest.AddTest(_IDReturnTime);
                            }
                            else
                            {
                                _IDReturnTime.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                _IDReturnTime.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(_IDReturnTime);
                            }
                        }
                        else
                        {
                            _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                            _ValidateResult.UpdateTestDesc("Tester unable to send ADT/4e packet, Verify the setup and rerun");
                            qITest.AddTest(_ValidateResult);
                        }

                    }
                    else
                    {
                        // The termination check receives the CFG_AND_ADAPT_RQST length from
                        // GetMsgLengthfromEnum.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(_ValidateResult, qIvalidationhelper, (int)AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.CFG_AND_ADAPT_RQST));
                        qITest.AddTest(_ValidateResult);
                    }
                }
                else
                {
                    // Only sub-result 1 is recorded when the Configuration-type phase is missing;
                    // sub-results 2 and 3 are never created in that case.
                    _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                    _ValidateResult.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(_ValidateResult);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return status;
        }

        #endregion.......Validate Tests......................

        #endregion ........TestCase Validate Function...............

        #region Status Panel Messages
        /// <summary>
        /// Expects one CFG_AND_ADAPT_RQST packet, the type both CFG-phase searches in the
        /// validation use.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstSmgs = new List<StatusMessageElement>();

           
            StatusMessageElement _msg_SS_PROP = new StatusMessageElement(MsgType.CFG_AND_ADAPT_RQST, false, 1, MsgDecodedEnum.ReceivedExptdContent);
            _msg_SS_PROP.strReceivedExpData = "Tester sent ADT/4e data packet.";
            _msg_SS_PROP.strNotreceivedExpData = "Tester yet to send ADT/4e data packet, please adjust the coil!";
            _lstSmgs.Add(_msg_SS_PROP);
            return new StatusMessage(_lstSmgs, 1);
        }

        #endregion
    }

    /// <summary>
    /// Sends 0x38 followed by the UpdatePayload(56) body and grades a PROP_3 packet found directly
    /// in a Configuration-type phase, as ILL_028 does, with no separate CFG phase.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_024 : iTestCase
    {

        #region .....................

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {

            get { return testObj; }

            set { testObj = value; }

        }



        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion.......Public_Functions................



        #region ................Constructor...............

        /// <summary>
        /// Body bytes from UpdatePayload(56), replaced on each selected run.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_024()

        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        #endregion............................ Constructor.................



        #region .........TestCase execute Function............

        public bool ExecuteTestcase()

        {

            bool Executiondone = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            
            if ((bool)testCase.TestResultObject.m_IsSelected)
            {

         
                // 0x38 equals the 56 passed to UpdatePayload; for a body of n bytes the payload
                // sent is n+1 bytes with 0x38 first.
                payload = ObjComm.objhelper.UpdatePayload(56);
                List<byte> PayLoad = new List<byte>() { 0x38 };
                PayLoad.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.HFAI, SectionID.Configuration, false, true, PayLoad, false);

                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.HFAI, true, true);
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.VerticalMovement, CoilType.HFAI, true, true);
                ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.HFAI));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return Executiondone;
        }

        #endregion......TestCase execute Function............



        #region ......TestCase Validate Function...............

        /// <summary>
        /// Validation needs a stored capture; with an empty list it reports FailedToExecute, and in
        /// manual mode it leaves the result alone.
        /// </summary>
        public bool ValidateTest()

        {

            bool retValue = false;


            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FailedToExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retValue;
        }


        /// <summary>
        /// Validate Function for Validation Engine.
        /// Take 2 parameters, QITestResult in which TestCase to validate should be added
        /// and Validation package on which Test needs to be done
        /// </summary>
        /// <param name="qITest">QIT est result wher test needs to be added</param>
        /// <param name="qIvalidationhelper">Validation package</param>
        /// <returns>true/false based on the test executed</returns>

        #region...........Validate Tests......................

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)

        {

            bool status = false;


            try
            {

                QITestResult _ValidateResult = new QITestResult("TD_8_2_6 : Verify Prop/3 packet", 1);
                QITestResult _ValidateReerTFBitResult = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult _IDReturnTime = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dIDReturnTime = 0.00;



                // The phase search matches ILL_028, starting at 0 with argument 2, and a missing
                // phase again leads to the termination check, not to FailedToExecute.
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 2, MsgType.POWER_TRANSFER);


                if (configPhase != null)
                {
                    // The first PROP_3 packet of that phase is the tester's packet and the
                    // reference for both sub-result 1 and the T_terminate measurement.
                    QIMsg cfgpackets = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.PROP_3, 1);
                    if (cfgpackets != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(_ValidateResult, cfgpackets.GlobalPktIndex, cfgpackets.dStartTime, cfgpackets.dStopTime);
                        _ValidateResult.UpdateTestResult(TestResult.PASS);
                        _ValidateResult.UpdateTestDesc("Tester sent Prop/3 data packet at " + ModuleHelper.FormatTime(cfgpackets.dStartTime));
                        qITest.AddTest(_ValidateResult);

                        // Sub-result 2 is added whether or not an identification packet was found,
                        // since the lookup result goes straight to VerifyIdentificationPacket.
                        QIMsg _idpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(_ValidateReerTFBitResult, _idpacket);
                        qITest.AddTest(_ValidateReerTFBitResult);
                        // Detach is searched from the Configuration-type phase index because this
                        // case has no CFG phase.
                        QIPhaseControl DetachPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, configPhase.index, 1, MsgType.POWER_TRANSFER);
                        if (DetachPhase != null)
                        {
                            QIMsg ReceivedPwPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(DetachPhase, MsgType.EXTENDED_3, 1);
                            ObjComm.objhelper.GetT_terminate(_IDReturnTime, ReceivedPwPkt, cfgpackets);
                            qITest.AddTest(_IDReturnTime);
                        }
                        else
                        {
                            _IDReturnTime.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            _IDReturnTime.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(_IDReturnTime);
                        }
                    }
                    else
                    {
                        _ValidateResult.UpdateTestResult(TestResult.FailedToExecute);
                        _ValidateResult.UpdateTestDesc("Tester unable to send Prop/3 packet, Verify the setup and rerun");
                        qITest.AddTest(_ValidateResult);
                    }
                }
                else
                {
                    // Without the phase, the termination check is given the PROP_3 length from
                    // GetMsgLengthfromEnum and fills sub-result 1 only.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(_ValidateResult, qIvalidationhelper, (int)AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.PROP_3));
                    qITest.AddTest(_ValidateResult);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged with the TestId and ValidateTest still returns status;
                // sub-results already added are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return status;
        }

        #endregion.......Validate Tests......................

        #endregion ........TestCase Validate Function...............

        #region Status Panel Messages
        /// <summary>
        /// Expects one PROP_3 packet, so the wait in ExecuteTestcase and the validation look for
        /// the same message type.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstSmgs = new List<StatusMessageElement>();

          
            StatusMessageElement _msg_SS_PROP = new StatusMessageElement(MsgType.PROP_3, false, 1, MsgDecodedEnum.ReceivedExptdContent);
            _msg_SS_PROP.strReceivedExpData = "Tester sent Prop/3 data packet.";
            _msg_SS_PROP.strNotreceivedExpData = "Tester yet to send Prop/3 data packet, please adjust the coil!";
            _lstSmgs.Add(_msg_SS_PROP);
            return new StatusMessage(_lstSmgs, 1);
        }
        #endregion
    }
}
