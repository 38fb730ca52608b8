/*
 * Runs one configuration-phase compliance check on the primary coil that sends an extra FOD
 * packet, and then grades what was captured. ExecuteTestcase takes the packet bytes from
 * EnumDecodeV_1_3 for Illegal_FOD_QF and sends them within the CPX configuration section. It then
 * prompts a move and restore of the transmitter, waits for status messages and stores the capture
 * as a QIvalidationhelper. ValidateTest locates the configuration phase and then a configuration
 * window holding FOD_QF. It adds up to three sub-results: the FOD status value, the identification
 * check and T_terminate. A capture stored by ExecuteTestcase is needed before ValidateTest can
 * grade anything.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_6 : Verify FOD data packet is not NAK'd32 by the BSUT
    /// in CPX configuration phase
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_015 : QITestCases.iTestCase
    {
        #region Local Data
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected run of ExecuteTestcase, and ValidateTest reads only
        /// index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Data

        /// <summary>
        /// Must be assigned before either public method runs, since both read its TestId and
        /// TestResultObject directly.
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
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        /// <summary>
        /// TD_8_2_6 : This testcase will execute
        /// TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_015 test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // The service is started and later stopped even for an unselected test, which sends
            // and captures nothing.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The bytes from EnumDecodeV_1_3 become the additional packet unchanged, with no
                // leading byte added.
                payload = m_ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_FOD_QF);

                // Sends only the added packet (isRegularPkts false) in the CPX configuration
                // section, with isTerminate false so the session stays open for the operator
                // steps.
                m_ObjComm.StartTestCase_V_1_3((int)TestSectionId.S612,
                   CoilType.PRIMARY, SectionID.S812_CFGCOMPLIANCE_CPX,
                   isTerminate: false, addAdditionalPkts: true,
                    additionalPkts: payload,
                    isRegularPkts: false, callForPing: true);

                m_ObjComm.Pol_UserInteractions(TestAction.MovePTX, CoilType.PRIMARY);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.RestorePTX, CoilType.PRIMARY);

                // Passes 10, the one-minute delay parameter and the current update count, with the
                // FOD_QF element from AddStatusMsgs. The capture is stored afterwards whether or
                // not the wait succeeded.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),
                                        ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Returns false on every path; the capture list carries the outcome.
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
                    // Grades only the first capture, then writes the TestResult left on
                    // TestResultObject back through UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(
                                   testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture, for example after an unselected run, yields NA with a rerun
                    // hint.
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
                QITestResult t68 = new QITestResult("TD_8_2_6 : Verify FOD packet", 1);
                QITestResult t58a = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult ttermiante = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);



                // Searches for the configuration phase from 0. When it is absent, the outer else
                // branch sets t68 to NA and adds nothing else.
                QIPhaseControl qIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_CONFIGURATION_PHASE
                                             , 0, CoilType.PRIMARY, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);



                if (qIPhase != null)
                {


                    // Looks up the configuration window from the configuration phase's index with
                    // FOD_QF as the message type. If it is missing, t68 goes to
                    // ValidateIllegalPacketsTermination_CFG with the FOD_QF message length.
                    QIPhaseControl qConfigPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.WPT_CONFIGURATION_WINDOW,
                                          qIPhase.index, CoilType.PRIMARY, MsgType.FOD_QF);

                    if (qConfigPhase != null)
                    {

                        var FOD_pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qConfigPhase, MsgType.FOD_QF, CoilType.PRIMARY);
                        if (FOD_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(t68, FOD_pkt.GlobalPktIndex, FOD_pkt.dStartTime, FOD_pkt.dStopTime);
                            // The FOD_STATUS element is read after the timing mapping and is what
                            // decides t68 below.
                            QIMsgElement QF = m_ObjComm.objhelper.GetQIdecodedElement(FOD_pkt.iMsgElements
                                        , MsgDecodedEnum.FOD_STATUS);
                            // Only a DecodedVal of exactly 57 passes; any other value gives NA.
                            // ParamValue is printed in hex in both texts, so 255 would show as
                            // 0xFF.
                            if (QF.DecodedVal == 57)
                            {
                                t68.UpdateTestResult(TestResult.PASS);
                                t68.UpdateTestDesc("Tester sent FOD data packet with support data " +
                                    "as 0x" + QF.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(FOD_pkt.dStartTime, Units.SECS));
                                qITest.AddTest(t68);
                            }
                            else
                            {
                                // NA rather than FAIL, and the identification and T_terminate
                                // checks still run afterwards.
                                t68.UpdateTestResult(TestResult.NA);
                                t68.UpdateTestDesc("Tester sent FOD data packet with support data " +
                                    "as 0x" + QF.ParamValue.ToString("X"));
                                qITest.AddTest(t68);
                            }


                            // The identification packet comes from the configuration phase rather
                            // than the window, and goes on without a null check.
                            var idenPkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.Identification, CoilType.PRIMARY);

                            m_ObjComm.objhelper.VerifyIdentificationPacket(t58a, idenPkt, CoilType.PRIMARY);
                            qITest.AddTest(t58a);

                            // The negotiation phase is searched given the window's index. If it is
                            // found, GetT_terminate grades ttermiante from its DETACH packet and
                            // the FOD packet; if not, ttermiante is set to FAIL.
                            QIPhaseControl qNegPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
                                         qConfigPhase.index, CoilType.PRIMARY, (MsgType)MsgDecodedEnum.CONFIGURATION_PHASE);

                            if (qNegPhase != null)
                            {
                                var detach = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qNegPhase, MsgType.DETACH, CoilType.PRIMARY);
                                m_ObjComm.objhelper.GetT_terminate(ttermiante, detach, FOD_pkt);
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
                            // The window holds no FOD_QF packet, so only t68 is recorded, as NA.
                            t68.UpdateTestResult(TestResult.NA);
                            t68.UpdateTestDesc("Tester unable to send FOD packet, Verify the setup and rerun");
                            qITest.AddTest(t68);
                        }
                    }
                    else
                    {
                        m_ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(t68, qIvalidationhelper,
                            MsgType.FOD_QF.GetMsgLengthfromEnum());
                        qITest.AddTest(t68);
                    }

                }
                else
                {
                    t68.UpdateTestResult(TestResult.NA);
                    t68.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(t68);
                }
            }
            catch (Exception ex)
            {
                // Logs any exception with the test id and carries on. Sub-results already added
                // remain on qITest.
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
            // Builds a single expected FOD_QF element, tagged as a user action; the two strings
            // below are what the operator sees.
            StatusMessageElement stsmsg = new StatusMessageElement(MsgType.FOD_QF,
                                                false, 1, MsgDecodedEnum.USER_ACTION, null);


            stsmsg.strReceivedExpData = "Tester sent FOD/qf data packet.";
            stsmsg.strNotreceivedExpData = "Tester yet to send FOD/qf data packet, please adjust the coil!";

            lststatusmsg.Add(stsmsg);

            return new StatusMessage(lststatusmsg);
        }


    }
}
