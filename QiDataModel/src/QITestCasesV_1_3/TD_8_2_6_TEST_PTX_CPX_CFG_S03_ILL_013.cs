/*
 * Runs one configuration-phase compliance check on the primary coil in which an extra data packet,
 * the byte 25 followed by a payload from UpdatePayload, is sent, and then grades the capture.
 * ExecuteTestcase starts the service, sends that packet and prompts a move and restore of the
 * transmitter. It then waits for status messages and appends the captured messages as a
 * QIvalidationhelper. ValidateTest grades the first stored capture into up to three sub-results on
 * the test's result object: the packet, the identification check and T_terminate. ExecuteTestcase
 * has to run first, or ValidateTest reports NA.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_6 : Verify Prop/1o Data packet is not NAK'd32 by the BSUT
    /// in CPX Configuration phase
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_013 : QITestCases.iTestCase
    {
        #region Local Data
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled only by ExecuteTestcase, one entry per selected run; grading uses index 0 alone.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        List<byte> payload = new List<byte>() ;
        #endregion

        #region Public Data

        /// <summary>
        /// Both public methods dereference this without a null check, so it must be assigned before
        /// either is called.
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
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        /// <summary>
        /// TD_8_2_6 : This testcase will execute
        /// TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_013 test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service and Stop_Service bracket the whole method, including the case where
            // the test is not selected and nothing is sent.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The value 25 is both the UpdatePayload argument and the leading byte. A returned
                // payload of [0xAA] yields datapkt [25, 0xAA].
                payload = m_ObjComm.objhelper.UpdatePayload(25);
                List<byte> datapkt = new List<byte>() { 25 };
                datapkt.AddRange(payload);
    
                // isRegularPkts false with addAdditionalPkts true sends the built packet in the
                // CPX configuration section. isTerminate false keeps the link up for the operator
                // steps.
                m_ObjComm.StartTestCase_V_1_3((int)TestSectionId.S612,
                   CoilType.PRIMARY, SectionID.S812_CFGCOMPLIANCE_CPX,
                   isTerminate: false, addAdditionalPkts: true,
                    additionalPkts: datapkt,
                    isRegularPkts: false, callForPing: true);

                m_ObjComm.Pol_UserInteractions(TestAction.MovePTX, CoilType.PRIMARY);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.RestorePTX, CoilType.PRIMARY);

                // Passes 10, the one-minute delay parameter and the current update count, together
                // with the element from AddStatusMsgs. The captured messages are taken afterwards
                // whether or not the wait succeeded.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),
                                        ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

            
            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Always returns false; results flow through qIvalidationhelpers instead.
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
                    // Grades the first capture into TestResultObject's sub-results, then writes
                    // its TestResult back through UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(
                                   testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture, as when the test was unselected, gives NA with a rerun message.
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
                QITestResult t75 = new QITestResult("TD_8_2_6 : Verify Prop/1o packet", 1);
                QITestResult t58a = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult ttermiante = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);



                // The configuration phase is searched from 0. If it is absent, t75 is graded by
                // ValidateIllegalPacketsTermination_CFG with the Prop/1o message length.
                QIPhaseControl qIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_CONFIGURATION_PHASE
                                             , 0, 2, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);



                if (qIPhase != null)
                {

                    var Prop_pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.PROP_1O, CoilType.PRIMARY);
                    if (Prop_pkt != null)
                    {
             
                        // Maps t75 to the packet's global index and timing. The packet's presence
                        // in the phase alone makes t75 PASS.
                        ModuleHelper.Map_TestResult_Index_Timing(t75, Prop_pkt.GlobalPktIndex, Prop_pkt.dStartTime, Prop_pkt.dStopTime);
                        {
                            t75.UpdateTestResult(TestResult.PASS);
                            t75.UpdateTestDesc("Tester sent Prop/1o data packet at " + ModuleHelper.FormatTime(Prop_pkt.dStartTime, Units.SECS));
                            qITest.AddTest(t75);
                        }

                        // No null check on idenPkt; t58a is added with whatever
                        // VerifyIdentificationPacket sets.
                        var idenPkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.Identification, CoilType.PRIMARY);

                        m_ObjComm.objhelper.VerifyIdentificationPacket(t58a, idenPkt, CoilType.PRIMARY);
                        qITest.AddTest(t58a);

                        // The negotiation phase is searched given the configuration phase's index.
                        // When it is found, ttermiante comes from its DETACH packet and the
                        // Prop/1o packet via GetT_terminate; when it is missing, ttermiante is
                        // marked FAIL.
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
                        // The phase has no Prop/1o packet, so only t75 is recorded, as NA.
                        t75.UpdateTestResult(TestResult.NA);
                        t75.UpdateTestDesc("Tester unable to send Prop/1o packet, Verify the setup and rerun");
                        qITest.AddTest(t75);
                    }

                }
                else
                {
                    m_ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(t75, qIvalidationhelper,
                        MsgType.PROP_1O.GetMsgLengthfromEnum());
                    qITest.AddTest(t75);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the test id and continues. Sub-results added before the
                // throw remain on qITest.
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
            // Builds a single element expecting PROP_1O, tagged as a user action; the strings
            // below are shown to the operator.
            StatusMessageElement stsmsg = new StatusMessageElement(MsgType.PROP_1O,
                                                false, 1, MsgDecodedEnum.USER_ACTION, null);


            stsmsg.strReceivedExpData = "Tester sent Prop/1o data packet.";
            stsmsg.strNotreceivedExpData = "Tester yet to send Prop/1o data packet, please adjust the coil!";

            lststatusmsg.Add(stsmsg);

            return new StatusMessage(lststatusmsg);
        }


    }
}
