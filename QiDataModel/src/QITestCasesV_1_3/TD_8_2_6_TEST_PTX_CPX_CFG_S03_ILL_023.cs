using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that sends an ADT/3o data packet while the station is in the configuration phase,
    /// then checks that the station ends power transfer.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_023 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Replaced in ExecuteTestcase by the payload that UpdatePayload builds for ADT/3o, so the
        /// starting empty list is never sent.
        /// </summary>
        private List<Byte> payload = new List<Byte>();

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

        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_023()
        {
            // Takes the tester communication object from the shared factory instead of building
            // its own, so every test case drives the same tester connection.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// executing the test case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service runs whether or not the case is selected, and Stop_Service at the end
            // always pairs with it, so a deselected case still opens and closes the service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The header byte goes first and the payload follows, so the packet reaches the
                // tester as the message type and then its body.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_3o); //adjust total length
                //1. start the test case in table 5.6. only exception is, this function needs to be set to "bPowerTransferPTU false" always.
                List<byte> msgtype = new List<Byte>() { (byte)MsgType.ADT_3o };
                msgtype.AddRange(payload);
                // The illegal packet is queued against the Readiness 2o section, so the tester
                // sends it in place of that step of the configuration phase.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.Msg_Readiness_2o, false, true, msgtype);
                ObjComm.Pol_UserInteractions(TestAction.ExecuteTestCase, CoilType.PTX);
                // This 500 ms pause gives the station time to acknowledge at 2o before validation
                // is requested; shortening it can leave the capture incomplete.
                ObjComm.WaitFor(500); //Setting the distance to ensure we got proper Ack at 2o reception 
                //2. stop the test.
                ObjComm.Pol_UserInteractions(TestAction.ValidateTestCase, CoilType.PTX);
                //3. wait for complete 8 packets from tester. Note: this function returns immediately if already 8 packets are received.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //4. preapre validate listtest and this needs to be added to validate message queue like below:
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retval;
        }
        /// <summary>
        /// For automation test only
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            if (ModuleHelper.IsManualMode == false) //it comes here only for automation
            {
                // An empty list means ExecuteTestcase never reached its Add call, for example
                // because the case was not selected, so the result is a warning and not a fail.
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is written back from the sub-results that the validation
                    // added to TestResultObject.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// validate the messages
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            #region Validation code
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_6 : Verify ADT/3o packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dTterm = 0;
                        // Results are nested: the configuration phase must be found first, then
                        // the readiness phase after it, then the ADT/3o packet inside that phase.
                        // A miss at any level ends the checks at that level.
                        QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1, MsgType.IX_FC ); //here passing 1cause we are using this function only for IX6FC packet test cases
                        if (qIPhaseControl != null)
                        {
                            // The search starts from the index of the configuration phase, so
                            // only a readiness phase found after that point counts.
                            QIPhaseControl qIPhase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Readiness, qIPhaseControl.index, 1, MsgType.ADT_3o); //here passing 1cause we are using this function only for IX6FC packet test cases
                            if (qIPhase3 != null)
                            {
                                QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase3, MsgType.ADT_3o, 1);
                                if (qiMsg != null)
                                {                                    
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest1, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("Tester sent ADT/3o data packet at "+ModuleHelper.FormatTime(qiMsg.dStartTime));
                                    qITest.AddTest(qITest1);
                                    QIMsg qiMsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Identification, 1);
                                    ObjComm.objhelper.VerifyIdentificationPacket(qITest2, qiMsg1, 1);
                                    qITest.AddTest(qITest2);
                                    // The terminate phase is searched from the readiness phase
                                    // index, so the End of Power Transfer is timed against the
                                    // illegal packet that came before it.
                                    QIPhaseControl qIPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminateFallingEdge, qIPhase3.index, 1, MsgType.IX_FC); //here passing 1cause we are using this function only for IX6FC packet test cases
                                    if (qIPhaseControl1 != null)
                                    {
                                        QIMsg qiMsgEnd = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl1, MsgType.EndPowerTransfer, 1);
                                        // T_terminate is measured from the illegal packet to the
                                        // End of Power Transfer packet; GetT_terminate records the
                                        // pass or fail on qITest3.
                                        ObjComm.objhelper.GetT_terminate(qITest3, qiMsgEnd, qiMsg);
                                        qITest.AddTest(qITest3);
                                    }
                                    else
                                    {
                                        // If no terminating falling edge is found after the
                                        // packet, the station did not end power transfer in time
                                        // and the step fails.
                                        qITest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(qITest3);
                                    }
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.WARNING);
                                    qITest1.UpdateTestDesc("Tester unable to send ADT/3o packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }
                            }
                            else
                            {
                                 // If no readiness phase holds the packet, the helper checks
                                 // termination from the capture alone, using the ADT/3o message
                                 // length.
                                 ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_3o));
                                 qITest.AddTest(qITest1);
                            }
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.WARNING);
                            qITest1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest1);
                        }
                
            }
            catch (Exception ex)
            {
                // Any exception is only logged. retval stays false, and whatever sub-results were
                // added before the throw remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            } 
            #endregion //end of validation code
            return retval;
        }
        /// <summary>
        /// This method gives ability to add status messages as to that fra and to which packets we are expecting messages.
        /// If your packets are two, since its prop2o you need not to add status else like Get configuration etc.. add here expected packets with valid/invalid fra numbers.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();
            // Waits for one ADT/3o packet; the capture wait reports progress with these texts.
            StatusMessageElement statusmsgelement = new StatusMessageElement(MsgType.ADT_3o, false, 1, MsgDecodedEnum.CoilID);
            statusmsgelement.strReceivedExpData = "Tester sent ADT/3o data packet.";
            statusmsgelement.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            statusmsg.Add(statusmsgelement);
            return new StatusMessage(statusmsg, 1);
        }
    }
}
