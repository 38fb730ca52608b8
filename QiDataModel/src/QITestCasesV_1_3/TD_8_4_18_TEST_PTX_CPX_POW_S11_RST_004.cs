/*
 * Runs and then judges one low-power test case in which the tester sends one fixed packet in a
 * timed loop. The test checks that the tester's End Power Transfer (EPT) packet falls inside a
 * window after a Control Error, and that the base station's next ping starts 60–500 ms after that
 * packet. ExecuteTestcase must run first: it loads the tester loop, starts the case, waits for the
 * messages listed by AddStatusMsgs and stores the capture as a QIvalidationhelper. ValidateTest
 * then reads the first stored capture and adds up to three numbered sub-results to the case's
 * result object.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both public methods dereference testCase without a null check, so the caller must set it
    /// before calling either one.
    /// </summary>
    class TD_8_4_18_TEST_PTX_CPX_POW_S11_RST_004 : QITestCases.iTestCase
    {
        #region [ Private Memebers ]
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run. ValidateTest reads only index 0 and
        /// treats an empty list as a failed capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region [ Public Memebers ]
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
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Consructor    
        /// </summary>
        public TD_8_4_18_TEST_PTX_CPX_POW_S11_RST_004()
        {
            //Instantiate the Config object and store in client property
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Assigned through the property, so the list exists before ExecuteTestcase adds to it;
            // assigning a new list through the setter later drops any capture already stored.
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        #endregion

        #region [ Public Functions ]
        /// <summary>
        /// Public Method to execute the test
        /// </summary>
        /// <returns>whether executed successfully or not</returns>
        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase returns C_FALSE. The outcome is reported
            // through testCase.TestResultObject instead.
            bool _bTestCaseSts = C_FALSE;

            // Call the start service before the test begins.
            m_ObjComm.Start_Service(testCase.TestId);

            // When the case is not selected, only the start and stop services run and no capture
            // is stored, so a later ValidateTest outside manual mode records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This list holds just the one packet built below, and it becomes the tester's
                // loop content.
                List<QiPacket> Tester_Packets = new List<QiPacket>();

                QiPacket _QiPacket = new QiPacket(5.0, 0, 2, 0x00, false, false);
                _QiPacket.payload = new List<byte>() { 0x0B };
                // The packet carries its single payload byte with no preamble.
                _QiPacket.PreambleCount = 0;
                Tester_Packets.Add(_QiPacket);

                // The tester is cleared and the loop is loaded before StartTestCase_V_1_3 runs, so
                // the packet list is already in place when the case starts.
                m_ObjComm.objTester.ClearPrevTestCase();
                m_ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.AfterCalIdentandConfig, Tester_Packets);

                //Function to handle different test cases on given debug state
                m_ObjComm.StartTestCase_V_1_3((int)TestCaseIDs.TD_8_4_18_TEST_PTX_CPX_POW_S11_RST_004,
                                     CoilType.LowPower_CoilTypeDefinition, SectionID.PowerTransfer, false,
                                     false);

                //Start listening the messages from device under test
                m_ObjComm.Pol_UserInteractions(TestAction.StartListening);

                // Adds a delay of time to make rest of the step to wait
                m_ObjComm.WaitFor(500, null, false, 0, null, false);

                //Periodically check the validity of the captured message
                m_ObjComm.Pol_UserInteractions(TestAction.CheckValidity, CoilType.LowPower_CoilTypeDefinition);

                // Waits for BSUT to transition to expected phase by checking for validity of the messages.
                m_ObjComm.waitforvalidMsgs(10, 180, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is stored whatever waitforvalidMsgs found, because its outcome is
                // not checked here; ValidateTest decides pass or fail from the stored messages.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LowPower_CoilTypeDefinition));
            }

            // Call the stop service once the test is finished.
            m_ObjComm.Stop_Service(testCase.TestId);

            return _bTestCaseSts;
        }

        /// <summary>
        /// Once received the events from the lower layers via events, the received packets are validated in here
        /// </summary>
        /// <returns>Returns true on success or false in failure</returns>
        public bool ValidateTest()
        {
            bool _bValidateTestSts = C_FALSE;

            // In manual mode nothing is written to the result object, and C_FALSE is returned.
            if (!IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates the QI data packets and sets the test result.
                    _bValidateTestSts = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    //Update the final Validation results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //Update the final Validation results.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return _bValidateTestSts;
        }

        /// <summary>
        /// This overload returns false on every path. Its findings go into qITest as sub-results,
        /// added in the order phase, EPT, T nextping.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            try
            {
                #region [Start of validation]
                QITestResult QPhase = new QITestResult($"TD_8_4_18 : Verify Power Transfer Phase", 1);
                QITestResult QEPT = new QITestResult($"TD_8_4_18 : Verify EPT packet", 2);
                QITestResult QTNxtPing = new QITestResult($"TD_8_4_18 : Measure T nextping", 3);
                #endregion End of validation

                // Null means no power transfer phase matched with EndPowerTransfer; in that case
                // only the failed phase result is recorded.
                var qIpwrxferphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPowerTransfer);
                if(qIpwrxferphase!=null)
                {
                    QPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QPhase);

                    QIMsg rxlv2, qIEpt;
                    // The Control Error and the EPT are both taken from the same phase, so the
                    // window below is measured inside that phase.
                    rxlv2 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIpwrxferphase, MsgType.ControlError, 1);
                    qIEpt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIpwrxferphase, MsgType.EndPowerTransfer, 1);

                    if (qIEpt != null)
                    {
                        // Both bounds are strict and relative to the Control Error start. Example:
                        // a Control Error at 10.0 gives the window (12.0, 18.0), so an EPT at 15.3
                        // passes and one at exactly 12.0 fails.
                        if (qIEpt.dStartTime < rxlv2.dStartTime + 8 && qIEpt.dStartTime > rxlv2.dStartTime + 2)
                            QEPT.UpdateTestResult(TestResult.PASS);
                        else
                            QEPT.UpdateTestResult(TestResult.FAIL);

                        QEPT.UpdateTestDesc("Tester sent EPT packet at " + FormatTime(qIEpt.dStartTime, Units.MSEC) + " Limits[ " + FormatTime(rxlv2.dStartTime + 2, Units.MSEC) + "~" + FormatTime(rxlv2.dStartTime + 8, Units.MSEC) + " ]", -1);

                        // Every EPT packet in the phase, not only the first, goes to the
                        // consecutive-timing check. That check updates the same QEPT result.
                        var packets = qIpwrxferphase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);

                        m_ObjComm.objhelper.ValidateConsecutivePacketTiming(QEPT, packets, 5000, 3000);
                        
                        // Links the EPT sub-result in the report to the first EPT packet's index
                        // and its start and stop times.
                        Map_TestResult_Index_Timing(QEPT, qIEpt.GlobalPktIndex, qIEpt.dStartTime, qIEpt.dStopTime);

                        qITest.AddTest(QEPT);

                        // The ping phase is searched relative to the power transfer phase's index,
                        // with FSK as the message type. The numeric limits are passed through as
                        // given.
                        var qIping = m_ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, qIpwrxferphase.index, 1, MsgType.FSK, 0.025, 2.8);
                        if (qIping != null)
                        {
                            var qifsk = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIping, MsgType.FSK, 1);
                            double TNxtPing = 0;
                            // The gap runs from the end of the EPT to the start of the first FSK
                            // packet in the ping phase. Example: an EPT stop at 20.000 and an FSK
                            // start at 20.150 give 0.150, which is inside the inclusive 0.06–0.5
                            // limits.
                            TNxtPing = qifsk.dStartTime - qIEpt.dStopTime;

                            // A gap outside the limits records NOT_EXECUTED. FAIL is recorded only
                            // when no ping phase is found.
                            if (TNxtPing >= 0.06 && TNxtPing <= 0.5)
                                QTNxtPing.UpdateTestResult(TestResult.PASS);
                            else
                                QTNxtPing.UpdateTestResult(TestResult.NOT_EXECUTED);

                            QTNxtPing.UpdateTestDesc("Measured T nextping is " + FormatTime(TNxtPing, Units.MSEC) + " at " + FormatTime(qIEpt.dStartTime, Units.MSEC) + " Limts[60 mS ~ 500 mS]", -1);
                            // Links the result to the interval actually measured, from the EPT
                            // stop to the FSK start.
                            Map_TestResult_Index_Timing(QTNxtPing, qIEpt.GlobalPktIndex, qIEpt.dStopTime, qifsk.dStartTime);
                        }
                        else
                        {
                            QTNxtPing.UpdateTestResult(TestResult.FAIL);
                            QTNxtPing.UpdateTestDesc("BSUT could not able to enter ping phase after EPT packet.", -1);
                        }
                        qITest.AddTest(QTNxtPing);
                    }
                    else
                    {
                        // QTNxtPing is not added in this branch, so the report holds only the
                        // phase and EPT entries.
                        QEPT.UpdateTestResult(TestResult.FAIL);
                        QEPT.UpdateTestDesc("Unable to measure T nextping since there is no EPT packet.", -1);
                        qITest.AddTest(QEPT);
                    }
                }
                else
                {
                    QPhase.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase with EPT data packet.", -1);
                    QPhase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QPhase);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining checks, keeps any sub-results already added,
                // and is logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return false; ;
        }

        /// <summary>
        /// Lists what waitforvalidMsgs waits for: a Control Error first, then an EPT, each paired
        /// with texts for the received and not-received cases. The 2 passed to StatusMessage
        /// matches the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsgElements = new List<StatusMessageElement>();
            StatusMessageElement msgElement;

            msgElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgType);
            msgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstMsgElements.Add(msgElement);

            msgElement = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2, MsgDecodedEnum.MsgType);
            msgElement.strReceivedExpData = "Tester sent EPT/rst data packet.";
            msgElement.strNotreceivedExpData = "Tester yet to send EPT/rst data packet, please adjust the coil!";
            lstMsgElements.Add(msgElement);

            return new StatusMessage(lstMsgElements, 2);
        }
    }
    #endregion
}
