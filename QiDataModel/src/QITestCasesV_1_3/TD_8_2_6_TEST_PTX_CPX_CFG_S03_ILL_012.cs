/*
 * Runs one configuration-phase compliance check on the primary coil and then grades what was
 * captured. ExecuteTestcase opens the tester service and sends an extra data packet made of the
 * byte 24 followed by a payload from UpdatePayload. It then prompts the operator to move and
 * restore the transmitter, waits for status messages and stores the captured messages as a
 * QIvalidationhelper. ValidateTest reads that stored capture and adds up to three sub-results to
 * the test's result object: the extra packet, the identification check and T_terminate.
 * ValidateTest only has something to grade after ExecuteTestcase has filled the capture list.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_6 : Verify Prop/1e Data packet is not NAK'd32 by the BSUT(Without length and (RECID,VAL) bits)
    /// in CPX Configuration phase
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_012 : QITestCases.iTestCase
    {
        #region Local Data
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture for each selected run, and ValidateTest reads only
        /// the entry at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        List<byte> payload = new List<byte>() ;
        #endregion

        #region Public Data

        /// <summary>
        /// Must be set before either public method runs, because both read its TestId and
        /// TestResultObject without a null check.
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
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        /// <summary>
        /// TD_8_2_6 : This testcase will execute
        /// TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_012 test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // The service is opened before the selection check and closed after it. An unselected
            // test therefore still starts and stops the service, but sends and captures nothing.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The same byte value is passed to UpdatePayload and used as the first byte of
                // datapkt. For example, a returned payload of [0x01, 0x02] gives datapkt [24,
                // 0x01, 0x02].
                payload = m_ObjComm.objhelper.UpdatePayload(24);
                List<byte> datapkt = new List<byte>() { 24 };
                datapkt.AddRange(payload);
    
                // Starts the CPX configuration compliance section with isRegularPkts false and the
                // built packet added. isTerminate is false, so the session stays open for the
                // operator steps that follow.
                m_ObjComm.StartTestCase_V_1_3((int)TestSectionId.S612,
                   CoilType.PRIMARY, SectionID.S812_CFGCOMPLIANCE_CPX,
                   isTerminate: false, addAdditionalPkts: true,
                    additionalPkts: datapkt,
                    isRegularPkts: false, callForPing: true);

                m_ObjComm.Pol_UserInteractions(TestAction.MovePTX, CoilType.PRIMARY);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.RestorePTX, CoilType.PRIMARY);

                // Waits on the status element built by AddStatusMsgs, passing 10, the one-minute
                // delay parameter and the current update count. Its result is not checked, so the
                // capture below happens either way.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),
                                        ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

            
            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // The return value stays false on every path; the outcome of the run is carried by the
            // stored capture.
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
                    // Only the first capture is graded. The overload adds sub-results to
                    // TestResultObject, and the resulting TestResult is then written back through
                    // UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(
                                   testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list, for example after a run where the test was not selected,
                    // gives NA with a rerun hint instead of a grade.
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
                QITestResult t74 = new QITestResult("TD_8_2_6 : Verify Prop/1e packet", 1);
                QITestResult t58a = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult ttermiante = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);



                // Searches the capture for the configuration phase starting at 0. When none is
                // found, the outer else branch grades t74 through
                // ValidateIllegalPacketsTermination_CFG using the Prop/1e message length.
                QIPhaseControl qIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_CONFIGURATION_PHASE
                                             , 0, 2, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);



                if (qIPhase != null)
                {

                    var Prop_pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.PROP_1E, CoilType.PRIMARY);
                    if (Prop_pkt != null)
                    {
             
                        // Ties t74 to the packet's global index and its start and stop times.
                        // Finding the packet inside the phase is enough to mark t74 PASS.
                        ModuleHelper.Map_TestResult_Index_Timing(t74, Prop_pkt.GlobalPktIndex, Prop_pkt.dStartTime, Prop_pkt.dStopTime);
                        {
                            t74.UpdateTestResult(TestResult.PASS);
                            t74.UpdateTestDesc("Tester sent Prop/1e data packet at " + ModuleHelper.FormatTime(Prop_pkt.dStartTime, Units.SECS));
                            qITest.AddTest(t74);
                        }

                        // The identification packet comes from the same phase and goes to
                        // VerifyIdentificationPacket without a null check. t58a is added whatever
                        // that call sets.
                        var idenPkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.Identification, CoilType.PRIMARY);

                        m_ObjComm.objhelper.VerifyIdentificationPacket(t58a, idenPkt, CoilType.PRIMARY);
                        qITest.AddTest(t58a);

                        // Looks for the negotiation phase, given the configuration phase's index.
                        // If it is found, GetT_terminate grades ttermiante from its DETACH packet
                        // and the extra packet; if not, ttermiante is failed directly.
                        QIPhaseControl qNegPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
                                     qIPhase.index, CoilType.PRIMARY, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);

                        if (qNegPhase != null)
                        {
                            var detach = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qNegPhase, MsgType.DETACH, CoilType.PRIMARY);
                            m_ObjComm.objhelper.GetT_terminate(ttermiante, detach, Prop_pkt);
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
                        // The phase exists but holds no extra packet. Only t74 is added, as NA,
                        // and the other two sub-results are not recorded.
                        t74.UpdateTestResult(TestResult.NA);
                        t74.UpdateTestDesc("Tester unable to send Prop/1e packet, Verify the setup and rerun");
                        qITest.AddTest(t74);
                    }

                }
                else
                {
                    m_ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(t74, qIvalidationhelper,
                        MsgType.PROP_1E.GetMsgLengthfromEnum());
                    qITest.AddTest(t74);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed, and sub-results already
                // added stay on qITest.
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
            // Builds a single expected element for PROP_1E, tagged as a user action. The two
            // strings set below are the operator texts for the seen and not-yet-seen cases.
            StatusMessageElement stsmsg = new StatusMessageElement(MsgType.PROP_1E,
                                                false, 1, MsgDecodedEnum.USER_ACTION, null);


            stsmsg.strReceivedExpData = "Tester sent Prop/1e data packet.";
            stsmsg.strNotreceivedExpData = "Tester yet to send Prop/1e data packet, please adjust the coil!";

            lststatusmsg.Add(stsmsg);

            return new StatusMessage(lststatusmsg);
        }

    }
}
