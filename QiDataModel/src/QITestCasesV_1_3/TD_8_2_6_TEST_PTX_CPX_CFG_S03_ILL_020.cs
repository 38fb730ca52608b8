using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that sends a proprietary Prop/2o packet during the configuration phase and checks
    /// that the station ends power transfer.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_020 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_020()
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
                // Header byte first, then the Prop/2o payload built by UpdatePayload.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.Prop_2o); //adjust total length
                //1. start the test case in table 5.6. only exception is, this function needs to be set to "bPowerTransferPTU false" always.
                List<byte> msgtype=new List<Byte>(){(byte)MsgType.Prop_2o};
                msgtype.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.Msg_Readiness_2o, false, true, msgtype);
                ObjComm.Pol_UserInteractions(TestAction.ExecuteTestCase, CoilType.PTX);
                // The pause lets the 2o acknowledge arrive before validation is requested.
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
                // An empty list means nothing was captured, so the result is a warning rather than
                // a fail.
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
                QITestResult qITest1 = new QITestResult("TD_8_2_6 : Verify Prop/2o packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double dTterm = 0;
                // Unlike the other cases, this search passes 2 and looks for the Prop/2o packet
                // directly in the configuration phase, with no readiness phase in between.
                QIPhaseControl qIPhaseControl= ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 2, MsgType.IX_FC);
                if(qIPhaseControl!=null)
                {
                    // A missing Prop/2o packet is a tester-side warning, not a fault of the
                    // station.
                    QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Prop_2o, 1);
                    if (qiMsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc("Tester sent Prop/2o data packet with at " + ModuleHelper.FormatTime(qiMsg.dStartTime));
                        qITest.AddTest(qITest1);
                        QIMsg qiMsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(qITest2, qiMsg1, 1);
                        qITest.AddTest(qITest2);
                        // The terminate search starts from the configuration phase index, because
                        // there is no separate readiness phase here.
                        QIPhaseControl qIPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminateFallingEdge, qIPhaseControl.index, 1, MsgType.IX_FC); //here passing 1cause we are using this function only for IX6FC packet test cases
                        if (qIPhaseControl1 != null)
                        {
                            QIMsg qiMsgEnd = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl1, MsgType.EndPowerTransfer, 1);
                            ObjComm.objhelper.GetT_terminate(qITest3, qiMsgEnd, qiMsg);
                            qITest.AddTest(qITest3);
                        }
                        else
                        {
                            // No terminating falling edge after the packet counts as a failure to
                            // end power transfer.
                            qITest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITest3.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.WARNING);
                        qITest1.UpdateTestDesc("Tester unable to send Prop/2o packet, Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // When the phase is not found, termination is judged from the capture using
                    // the Prop/2o length, instead of reporting that the configuration phase was
                    // not entered as the other cases do.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.Prop_2o));
                    qITest.AddTest(qITest1);
                }
                
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and sub-results added before the throw stay on
                // qITest.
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
            // Waits for one Prop/2o packet; the texts are shown while the capture waits.
            StatusMessageElement statusmsgelement = new StatusMessageElement(MsgType.Prop_2o, false, 1, MsgDecodedEnum.CoilID);
            statusmsgelement.strReceivedExpData = "Tester sent Prop/2o data packet.";
            statusmsgelement.strNotreceivedExpData = "Tester yet to send Prop/2o data packet, please adjust the coil!";
            statusmsg.Add(statusmsgelement);
            return new StatusMessage(statusmsg, 1);
        }
    }
}
