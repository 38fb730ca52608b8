using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that sends a Received Power packet carrying an illegal value during the
    /// configuration phase and checks that the station ends power transfer.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_021 : iTestCase
    {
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

        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_021()
        {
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
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msgtype = new List<Byte>();
                //3. ENCODING - decoded value 'Illegal_RP packet - this will encodes illegal rp value and sends the rp packet.'
                msgtype=ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP);
                //1. start the test case in table 5.6. only exception is, this function needs to be set to "bPowerTransferPTU false" always. 
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.Msg_Readiness_2o, false, true, msgtype);
                ObjComm.Pol_UserInteractions(TestAction.ExecuteTestCase, CoilType.PTX);
                // The pause waits for the 2o acknowledge before validation; shortening it can
                // leave the capture incomplete.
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
                // An empty list means no capture was stored, so the result is a warning.
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
                QITestResult qITest1 = new QITestResult("TD_8_2_6 : Verify Received Power packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dTterm = 0;                
                // The checks nest: configuration phase, then a readiness phase after it holding
                // RP_0, then the packet itself.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1, MsgType.IX_FC); //here passing 1cause we are using this function only for IX6FC packet test cases
                if(qIPhaseControl != null)
                {
                    QIPhaseControl qIPhase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Readiness, qIPhaseControl.index, 1, MsgType.ReceivedPower); //here passing 1cause we are using this function only for IX6FC packet test cases
                    if (qIPhase3 != null)
                    {
                        QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase3, MsgType.ReceivedPower, 1);
                        if(qiMsg!=null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(qITest1, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                            // The decoded RP0 element holds the received-power value that the
                            // tester actually sent.
                            QIMsgElement qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.RP0); //accessing rp packet value

                            // The packet is checked against the fixed expected value. Any other
                            // value is only a warning, and the remaining checks still run, since
                            // the station's response is still measured.
                            if (qIMsgElement1.ParamValue == 29795)
                            {
                                qITest1.UpdateTestResult(TestResult.PASS);
                                qITest1.UpdateTestDesc("Tester sent RP data packet with estimated received power value as 0x"+ qIMsgElement1.ParamValue.ToString("X")+"at "+ModuleHelper.FormatTime(qiMsg.dStartTime));
                                qITest.AddTest(qITest1);
                            }
                            else
                            {
                                qITest1.UpdateTestResult(TestResult.WARNING);
                                qITest1.UpdateTestDesc("Tester sent RP data packet with estimated received power value as 0x" + qIMsgElement1.ParamValue.ToString("X"));
                                qITest.AddTest(qITest1);
                            }
                            QIMsg qiMsg3 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(qITest2, qiMsg3,1);
                            qITest.AddTest(qITest2);
                            // The terminate phase is searched after the readiness phase, so
                            // T_terminate counts from the RP packet.
                            QIPhaseControl qIPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminateFallingEdge, qIPhase3.index, 1, MsgType.IX_FC); //here passing 1cause we are using this function only for IX6FC packet test cases
                            if (qIPhaseControl1 != null)
                            {
                                QIMsg qiMsgEnd = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl1, MsgType.EndPowerTransfer, 1);
                                ObjComm.objhelper.GetT_terminate(qITest3, qiMsgEnd, qiMsg);
                                qITest.AddTest(qITest3);
                            }
                            else
                            {
                                // No falling edge after the packet means the station did not stop
                                // power transfer in time.
                                qITest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                qITest3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest3);
                            }
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.WARNING);
                            qITest1.UpdateTestDesc("Tester unable to send RP packet, Verify the setup and rerun");
                            qITest.AddTest(qITest1);
                        }
                    }
                    else
                    {
                        // With no readiness phase found, termination is checked from the capture
                        // using the RP_0 length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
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
                // Exceptions are only logged; retval stays false.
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
            StatusMessageElement statusmsgelement = new StatusMessageElement(MsgType.ReceivedPower, false, 1, MsgDecodedEnum.CoilID);
            statusmsgelement.strReceivedExpData = "Tester sent RP data packet.";
            statusmsgelement.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            statusmsg.Add(statusmsgelement);
            return new StatusMessage(statusmsg, 1);
        }
    }
}
