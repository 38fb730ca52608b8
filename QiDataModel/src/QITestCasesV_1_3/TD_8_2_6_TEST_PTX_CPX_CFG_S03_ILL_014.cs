/*
 * Runs one configuration-phase compliance check on the primary coil that sends an extra Specific
 * Request packet, and then grades the capture. ExecuteTestcase takes the packet bytes from
 * EnumDecodeV_1_3 for Illegal_SRQ_GP and sends them within the CPX configuration section. It then
 * prompts the operator to move and restore the transmitter, waits for status messages and stores
 * the capture as a QIvalidationhelper. ValidateTest finds the configuration phase, then a
 * configuration window holding a SpecificRequest. It adds up to three sub-results: the request
 * value, the identification check and T_terminate. ValidateTest needs ExecuteTestcase to have
 * stored a capture first.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_6 : Verify Specific Request Data packet is not NAK'd32 by the BSUT
    /// in CPX Configuration phase
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_014 : QITestCases.iTestCase
    {
        #region Local Data
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures are appended by ExecuteTestcase for each selected run, and ValidateTest grades
        /// only the entry at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Data

        /// <summary>
        /// Read without a null check by both public methods, so it must be assigned beforehand.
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
        #endregion

        #region Constructor
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        /// <summary>
        /// TD_8_2_6 : This testcase will execute
        /// TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_014 test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // The service start and the stop at the end run even when the test is not selected, in
            // which case nothing is sent or captured.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The returned bytes are used as the additional packet exactly as given; no byte
                // is prepended here.
                payload = m_ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_GP);

                // Sends only the added packet (isRegularPkts false) in the CPX configuration
                // section, and leaves the session unterminated for the operator steps below.
                m_ObjComm.StartTestCase_V_1_3((int)TestSectionId.S612,
                   CoilType.PRIMARY, SectionID.S812_CFGCOMPLIANCE_CPX,
                   isTerminate: false, addAdditionalPkts: true,
                    additionalPkts: payload,
                    isRegularPkts: false, callForPing: true);

                m_ObjComm.Pol_UserInteractions(TestAction.MovePTX, CoilType.PRIMARY);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.RestorePTX, CoilType.PRIMARY);

                // Waits on the SpecificRequest element from AddStatusMsgs with 10, the one-minute
                // delay parameter and the current update count. The result is not checked, so the
                // capture is stored regardless.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),
                                        ComplianceSubtestEnum.NONE, CoilType.PRIMARY));


            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // The return value is false on every path; the capture list carries the outcome.
            return retval;
        }



        /// <summary>
        /// TD_8_2_6 : This will validate the test result
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded. The TestResult that the overload leaves on
                    // TestResultObject is written back through UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(
                                   testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list, such as after an unselected run, gives NA and a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, " +
                        "verify setup and re-run");
                }
            }

            return retVal;
        }



        /// <summary>
        /// TD_8_2_6 : Validate TA
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult t83 = new QITestResult("TD_8_2_6 : Verify SRQ/gp packet", 1);
                QITestResult t58a = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult ttermiante = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);



                // Finds the configuration phase from 0. If there is none, the outer else branch
                // records t83 as NA, and no other sub-result is added.
                QIPhaseControl qIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_CONFIGURATION_PHASE
                                             , 0, CoilType.PRIMARY, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);



                if (qIPhase != null)
                {


                    // The configuration window is looked up from the configuration phase's index
                    // with SpecificRequest as the message type. If it is missing, t83 is graded by
                    // ValidateIllegalPacketsTermination_CFG using the SpecificRequest message
                    // length.
                    QIPhaseControl qConfigPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.WPT_CONFIGURATION_WINDOW,
                                          qIPhase.index, CoilType.PRIMARY, MsgType.SpecificRequest);

                    if (qConfigPhase != null)
                    {

                        var SRQ_pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qConfigPhase, MsgType.SpecificRequest, CoilType.PRIMARY);
                        if (SRQ_pkt != null)
                        {
                            // The REQUEST element decides t83: a DecodedVal of 1 gives PASS and
                            // any other value gives NA. Both descriptions print ParamValue in hex,
                            // so 31 appears as 0x1F.
                            QIMsgElement Req = m_ObjComm.objhelper.GetQIdecodedElement(SRQ_pkt.iMsgElements
                                        , MsgDecodedEnum.REQUEST);
                            ModuleHelper.Map_TestResult_Index_Timing(t83, SRQ_pkt.GlobalPktIndex, SRQ_pkt.dStartTime, SRQ_pkt.dStopTime);
                            if (Req.DecodedVal == 1)
                            {
                                t83.UpdateTestResult(TestResult.PASS);
                                t83.UpdateTestDesc("Tester sent SRQ data packet with request " +
                                    "as 0x" + Req.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(SRQ_pkt.dStartTime, Units.SECS));
                                qITest.AddTest(t83);
                            }
                            else
                            {
                                // NA rather than FAIL, and the identification and T_terminate
                                // checks below still run.
                                t83.UpdateTestResult(TestResult.NA);
                                t83.UpdateTestDesc("Tester sent SRQ data packet with request " +
                                    "as 0x" + Req.ParamValue.ToString("X"));
                                qITest.AddTest(t83);
                            }


                            // The identification packet is taken from the configuration phase, not
                            // the window, and is passed on without a null check.
                            var idenPkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.Identification, CoilType.PRIMARY);

                            m_ObjComm.objhelper.VerifyIdentificationPacket(t58a, idenPkt, CoilType.PRIMARY);
                            qITest.AddTest(t58a);

                            // The negotiation search is given the window's index rather than the
                            // configuration phase's. ttermiante is then graded from its DETACH
                            // packet and the SRQ packet, or failed outright when no negotiation
                            // phase is found.
                            QIPhaseControl qNegPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
                                         qConfigPhase.index, CoilType.PRIMARY, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);

                            if (qNegPhase != null)
                            {
                                var detach = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qNegPhase, MsgType.DETACH, CoilType.PRIMARY);
                                m_ObjComm.objhelper.GetT_terminate(ttermiante, detach, SRQ_pkt); ;
                                qITest.AddTest(ttermiante);
                            }
                            else
                            {
                                ttermiante.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                ttermiante.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(ttermiante);

                            }

                        }
                        else
                        {
                            // The window exists but holds no SpecificRequest, so only t83 is
                            // recorded, as NA.
                            t83.UpdateTestResult(TestResult.NA);
                            t83.UpdateTestDesc("Tester unable to send Specific request packet, Verify the setup and rerun");
                            qITest.AddTest(t83);
                        }
                    }
                    else
                    {
                        m_ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(t83, qIvalidationhelper,
                            MsgType.SpecificRequest.GetMsgLengthfromEnum());
                        qITest.AddTest(t83);
                    }

                }
                else
                {
                    t83.UpdateTestResult(TestResult.NA);
                    t83.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(t83);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed, and earlier sub-results
                // stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retVal;
        }


                /// <summary>
        /// TD_8_2_6 : Build the status messages for the testcase execution
        /// </summary>
        /// <returns>StatusMessage</returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusmsg = new List<StatusMessageElement>();
            // Builds a single expected SpecificRequest element, tagged as a user action; the
            // strings below are the operator texts.
            StatusMessageElement stsmsg = new StatusMessageElement(MsgType.SpecificRequest,
                                                false, 1, MsgDecodedEnum.USER_ACTION, null);


            stsmsg.strReceivedExpData = "Tester sent SRQ/gp data packet.";
            stsmsg.strNotreceivedExpData = "Tester yet to send SRQ/gp data packet, please adjust the coil!";

            lststatusmsg.Add(stsmsg);

            return new StatusMessage(lststatusmsg);
        }

    }
}
