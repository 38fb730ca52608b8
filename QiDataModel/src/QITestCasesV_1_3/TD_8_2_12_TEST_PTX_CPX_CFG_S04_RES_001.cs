/*
 * Runs one tester capture and then checks the configuration packet the tester sent.
 * ExecuteTestcase wraps the run between Start_Service and Stop_Service. It has the operator adjust
 * the coil and then stop, waits for the status message built by AddStatusMsgs, and appends the
 * captured messages to qIvalidationhelpers. ValidateTest later reads only the first stored
 * capture. It finds two ping-phase matches, the selection phase before the second one, and the
 * first configuration packet in that phase, then records two configuration-bit checks as
 * sub-results of the case result. ExecuteTestcase must run first, or validation marks the result
 * INVALID.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_12_TEST_PTX_CPX_CFG_S04_RES_001 : iTestCase
    {
        /// <summary>
        /// Case details set by the caller. ExecuteTestcase and ValidateTest read its TestId and
        /// TestResultObject without a null check, so it must be assigned before either runs.
        /// </summary>
        TestCaseDetails testObj = null;
 
        private QI_TesterCommCfg m_ObjComm = null;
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

        /// <summary>
        /// Gets one entry per ExecuteTestcase run on a selected case. ValidateTest only ever reads
        /// index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_12_TEST_PTX_CPX_CFG_S04_RES_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting with an empty list means ValidateTest sees Count 0, and marks the result
            // INVALID, when nothing was captured, instead of failing on null.
            _qivalidation = new List<QIvalidationhelper>();
        }
        
        public bool ExecuteTestcase()
        {
            // retval is never changed, so this always returns false. The run's outcome is carried
            // by the captured messages instead.
            bool retval = false;
            // The service is started before the selection check and stopped after it, so an
            // unselected case still opens and closes the service but captures nothing.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Sets up the tester for this case. Unlike the illegal-packet cases, no payload
                // argument is passed.
                ObjComm.StartTestCase_V_1_3(12, CoilType.SPECIAL_CEILING_CENTERED, SectionID.Rectifier, false, true);
                // The operator is asked to adjust the coil, then after WaitFor(500) is asked to
                // stop, before the capture wait begins.
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopAdjustingCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                // Waits for the status messages from AddStatusMsgs, with the two-minute delay from
                // QITimingParameters as the limit. The return value is not checked, so
                // Getupdatedmsgs below stores whatever was captured either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SPECIAL_CEILING_CENTERED));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // In manual mode nothing is validated or updated, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is checked. The overload always returns
                    // false, so retval stays false.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result the result object already holds, after the sub-tests
                    // have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }

        /// <summary>
        /// Builds sub-results and adds them to qITest. retVal is never set, so the return is always
        /// false and the verdict lives in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            #region Unexpected Q&As
            try
            {
                // powertransferphase is added only on a failure branch. ConfigBits and
                // ConfigBitsInit are added only when a configuration packet is found.
                QITestResult powertransferphase = new QITestResult("TD_8_2_12 : Verify Power transfer Phase", 1);
                QITestResult ConfigBits = new QITestResult("TD_8_2_12 : Verify reserved bit fields in configuration packet", 2);
                QITestResult ConfigBitsInit = new QITestResult("TD_8_2_12 : Zero bit fields in CFG to one", 3);
                // Finds the first ping-phase match. If there is none, the sub-result fails with
                // the CE packet message.
                QIPhaseControl qIpingPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, 0, 0, MsgType.QI_Header);
                if (qIpingPhase != null)
                {
                    // A second ping-phase search, with 2 instead of 0 as the fourth argument,
                    // stands for the second control error packet. If it is missing, the case
                    // fails.
                    QIPhaseControl qITID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, 0, 2, MsgType.QI_Header);                    
                    if (qITID != null)
                    {
                        // PASS is set here, yet on the path where the configuration packet is
                        // found, powertransferphase is never added to qITest.
                        powertransferphase.UpdateTestResult(TestResult.PASS);
                        // Walks back from the second ping match's index to the preceding Selection
                        // phase, where the configuration packet is looked for.
                        QIPhaseControl qIcommphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection, qITID.index);
                        if (qIcommphase != null)
                        {
                            QIMsg qicfg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIcommphase, MsgType.Configuration, 1);
                            if (qicfg != null)
                            {
                                // The two checks differ only in which expected-value argument is
                                // set: 0xFF in one position for ConfigBits, and 0x01 in the next
                                // position for ConfigBitsInit. Every other position is -1.
                                ObjComm.objhelper.VerifyConfigurationPacket(ConfigBits, qicfg, -1, -1, -1, -1, -1, 0xFF, -1, -1);
                                ObjComm.objhelper.VerifyConfigurationPacket(ConfigBitsInit, qicfg, -1, -1, -1, -1, -1, -1, 0x01, -1);
                                qITest.AddTest(ConfigBits);
                                qITest.AddTest(ConfigBitsInit);
                            }
                            else
                            {
                                // A missing configuration packet or selection phase is marked
                                // INVALID, not FAIL, with a message pointing at the setup.
                                powertransferphase.UpdateTestDesc("Tester unable to send Configuration packet");
                                powertransferphase.UpdateTestResult(TestResult.INVALID);
                                qITest.AddTest(powertransferphase);
                            }
                        }
                        else
                        {
                            powertransferphase.UpdateTestDesc("BSUT unable to enter into Configuration Phase,verify the setup and rerun");
                            powertransferphase.UpdateTestResult(TestResult.INVALID);
                            qITest.AddTest(powertransferphase);
                        }
                      
                    }
                    else
                    {
                        powertransferphase.UpdateTestDesc("Tester unable to send second control error packet");
                        powertransferphase.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(powertransferphase);
                    }
                }
                else
                {
                    powertransferphase.UpdateTestDesc("Tester unable to send CE packets, Verify the setup and rerun.");
                    powertransferphase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(powertransferphase);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed. Sub-results added before
                // it stay in qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retVal;
            #endregion
        }

        /// <summary>
        /// Builds what waitforvalidMsgs watches for: a single SRQ_Preamble element, with texts for
        /// when it has and has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgLst = new List<StatusMessageElement>();
            StatusMessageElement preambleping = new StatusMessageElement(MsgType.SRQ_Preamble);
            preambleping.strReceivedExpData = "Tester established communication with BSUT, Monitor for second CE packet.";
            preambleping.strNotreceivedExpData = "Tester yet to establish communication with BSUT, please adjust the coil!";
            StatusMsgLst.Add(preambleping);

            return new StatusMessage(StatusMsgLst, 1);
        }
    }
}
