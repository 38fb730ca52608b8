using System;
using System.Collections.Generic;
using System.Linq;

using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001 -FOD-Illegal SS Packet
    ///</summary>
    /// <TestDescription> 
    ///Verify that PTU does not detach if it receives an illegal signal strength packet.
    ///</TestDescription>
    /// <TestStepInfo>
    ///Adjust the coil and press the play button to send Digital Ping and start the test.
    ///Remove the load from the receiver to force a change in the level of the load-modulated signal received at the Power Transmitting Unit.
    ///Immediately place the receiver on the setup and start this test.
    ///Send an out-of-bounds Signal Strength packet during the Negotiation Phase.This is done by serially transmitting the “legal” bit pattern followed by
    ///the “illegal” bit patterns, where the “legal” bit pattern is the five bit sequence “AAAAA”, and the “illegal” bit pattern is the five bit
    ///sequence “AAA1A”.
    ///The PTx wakes up, transmit Digital Ping at one of the allowed frequencies, and checks if there is a session with an authorized PRx. 
    ///If the PTx detects an authorized PRx, the PTx enters the Configuration Phase.
    ///</TestStepInfo>
    /// <TestExpResult>
    ///PTX detaches.
    ///</TestExpResult>
    /// <TestDefaultSetting>
    ///
    ///</TestDefaultSetting>
    /// <TestCaseActualExec>
    ///Found in methodology, section 4.4.4, pg 16-18
    ///</TestCaseActualExec>
    internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #region Class Methods

        //Constructor for Class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001()
        {
            // Initializing Protocol Controller Object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Class Properties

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

        #region TestCaseExecuteMethods

        /// <summary>
        /// Start the Test
        /// </summary_
        /// <returns></returns>
        public bool ExecuteTestcase()
        {

            // Always false here; the pass/fail verdict is carried by the result objects filled in
            // by ValidateTest, not by this return value.
            bool bFlag = false;


            // Start_Service and Stop_Service bracket the run even when the test is not selected,
            // so the service is always stopped again.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);


            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> DBytes = new List<byte>();
                // The tester payload is looked up from the Illegal_SIG entry and handed to
                // StartTestCase_V_1_3 so the receiver sends the illegal Signal Strength pattern.
                DBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SIG);
                //Clear the Pre state conditions for test case
                ObjComm.objTester.ClearPrevTestCase();
                // Configure Tester
                ObjComm.StartTestCase_V_1_3(5, CoilType.Reference,SectionID.Reserved, false,false,DBytes);

                // Dynamically Set timing for PacketToPacket
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.SS_Pkt_length);
                // The coil is moved before power transfer begins; the 500 ms wait lets the move
                // settle before BeginWPT.
                ObjComm.Pol_UserInteractions(TestAction.MoveTo, CoilType.TPR_MP1);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.BeginWPT, CoilType.Reference);

                //Get Valid Messages With in the timeout for the Testcase
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only one capture is stored per run; ValidateTest reads index 0 alone.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Reference));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return bFlag;
        }

        /// <summary>
        /// Validate the TestCaseResult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // In manual mode nothing is validated and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already aggregated from the sub-steps added in
                    // ValidateTest, so the overall verdict reflects them.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase never captured messages, either because
                    // the test was not selected or because capture failed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Validate the TestCaseResult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;

            // Any exception, including a null helper return dereferenced below, is only logged;
            // sub-results added before it stay in qITest.
            try
            {
                QITestResult qITestResult = new QITestResult("TD_8_3_5 : Verify Signal strength packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult qITestResult3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult qITestResult4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive SS packets", 4);

                /// Description:
                /// Things to check:
                /// 1. At some phase boundary, it verified and sent SS data packet correctly. 
                ///    And then it went into proper phase.
                /// 2. At that phase, it replaced second SS packet with SRQ.
                /// 

                ///What we will do here is...
                ///Locate negotiation phase
                double iStop_timing = 0;
                QIPhaseControl negotiationPhaseObj = null;
                QIPhaseControl NextPhaseObj = null;

                // Walks backwards so the last Power Transfer phase preceded by a Negotiation phase
                // is used. The loop stops at i > 0, so entry 0 is never examined.
                for(int i = qIvalidationhelper.QIPhaseControl.Count-1;i>0;i--)
                {
                    if(qIvalidationhelper.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // The helper is called twice with the same arguments, once to test for a
                        // match and once to keep the result.
                        if((ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,Phase_Type.Negotiate,qIvalidationhelper.QIPhaseControl[i].index)?.PhaseType == Phase_Type.Negotiate))
                        {
                            negotiationPhaseObj = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiate, qIvalidationhelper.QIPhaseControl[i].index);
                            break;
                        }                        
                    }
                }


                if (negotiationPhaseObj != null)
                {
                    //Get the Power Transfer Phase
                    NextPhaseObj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,negotiationPhaseObj.index, 0, MsgType.PowerControl);


                    //Verify that tester sent SS instead of SRQ. (verify this by checking length of that packet)
                    //Verify that tester sent correct illegal SS packet.

                    QIMsg qiMsg6 = ObjComm.objhelper.GetExpectedPacketfromPhase(NextPhaseObj, MsgType.SignalStrength, 1);



                    if (qiMsg6 != null)
                    {
                        //We got a SS packet. verify the timing...

                        QIMsgElement ssvaluemsgelement = ObjComm.objhelper.GetQIdecodedElement(qiMsg6.iMsgElements, MsgDecodedEnum.SignalStrength);

                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult, qiMsg6.GlobalPktIndex, qiMsg6.dStartTime, qiMsg6.dStopTime);
                        // The illegal packet is recognised by its exact decoded value: binary
                        // 11100010 is 226. Any other value means the tester did not inject the
                        // pattern.
                        if (ssvaluemsgelement.DecodedVal == Convert.ToInt32("11100010", 2))
                        {
                            qITestResult.UpdateTestResult(TestResult.Informational);
                            qITestResult.UpdateTestDesc("Tester sent illegal Signal Strength data packet at " + ModuleHelper.FormatTime(qiMsg6.dStartTime, Units.MILLI_SEC), -1);
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.INVALID_TEST);
                            qITestResult.UpdateTestDesc("Tester unable to send illegal Signal Strength data packet.", -1);
                        }

                        qITest.AddTest(qITestResult);

                        //Verify timing between SS packets...

                        List<QIMsg> listOfPackets = NextPhaseObj.qIMsgs.FindAll(x => x.msgType == MsgType.SignalStrength);
                        // qiMsg6 is switched to the last SS packet in the phase. That packet, not
                        // the first one found above, becomes the reference for T_terminate.
                        if (listOfPackets.Count > 0)
                        {
                            //Get if we have two packets.
                            qiMsg6 = listOfPackets.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult4, listOfPackets.First().GlobalPktIndex, listOfPackets.First().dStartTime, listOfPackets.First().dStopTime);
                        }
                        else
                            qiMsg6 = null;

                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITestResult4, listOfPackets);
                        // The consecutive SS packets are checked against 60 and 20, whose meaning
                        // is defined by ValidateConsecutivePacketTiming.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(qITestResult4, listOfPackets, 60, 20);
                        qITest.AddTest(qITestResult4);

                        //Verify the time for terminate and if detach is happenes,

                        QIPhaseControl FODPhaseObj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD, NextPhaseObj.index, 1, MsgType.PowerControl);


                        QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(FODPhaseObj,MsgType.CHR_OPR,1);
                        if (qiMsg != null)
                        {
                            //We saw this packet... measure timing between the start signal
                            //and end signal.

                            ObjComm.objhelper.GetT_terminate(qITestResult2, qiMsg, qiMsg6);
                            //Verify that BSUT detach within a minute after the start of CFG packet
                            QIMsg qiMsg2 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs,false, MsgType.Configuration, MsgCategory.Tester, 0, qiMsg.iMsgInd);
                            if (qiMsg2 != null)
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, qiMsg2.GlobalPktIndex, qiMsg2.dStartTime, qiMsg2.dStopTime);

                            // Nullable subtraction: if no Configuration packet was found, Diff is
                            // null and the comparison below is false, so no window failure is
                            // raised.
                            double? Diff = qiMsg.dStartTime - qiMsg2?.dStartTime;
                            // Window in the same units as dStartTime. The message text calls it
                            // one minute, which fits if those times are in seconds.
                            double TConfWindow = 60;
                            if (Diff > TConfWindow & Diff!=null)
                            {
                                qITestResult2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                // Exceeding the window marks the step InvalidTest, not FAIL.
                                qITestResult2.UpdateTestResult(TestResult.INVALID_TEST);
                            }
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // With no FOD phase, or none with a charge/operating-point packet, the
                            // test cannot see a detach, so this step fails with the T_terminate
                            // message.
                            qITestResult2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                            qITestResult2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult2);
                        }

                        //What if we get an SRQ packet after that?

                        List<QIMsg> qIMsgs2 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(negotiationPhaseObj.qIMsgs, MsgType.SpecificRequest);

                        QIMsg qiMsg3 = null;
                        foreach (QIMsg qiMsg4 in qIMsgs2)
                        {
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qiMsg4.iMsgElements, MsgDecodedEnum.GroupRequestID);

                            // A GroupRequestID of 1 identifies the SRQ/GP packet the tester should
                            // have replaced. Finding one means the replacement did not happen, so
                            // the test is invalid.
                            if (qIMsgElement.DecodedVal == 1.0)
                            {
                                qiMsg3 = qiMsg4;
                                qITestResult3.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qiMsg3.dStartTime, Units.MILLI_SEC), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult3, qiMsg4.GlobalPktIndex, qiMsg4.dStartTime, qiMsg4.dStopTime);
                                break;
                            }
                        }

                        // Expected case: no SRQ/GP was seen, confirming the SS packet took its
                        // place.
                        if (qiMsg3 == null)
                        {
                            qITestResult3.UpdateTestResult(TestResult.Informational);
                            qITestResult3.UpdateTestDesc("SRQ/GP packet is replaced with SS packet", -1);
                        }
                        else
                            qITestResult3.UpdateTestResult(TestResult.INVALID_TEST);

                        qITest.AddTest(qITestResult3);
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.INVALID_TEST);
                        qITestResult.UpdateTestDesc("Tester unable to send SS data packet in place of SRQ packet", -1);
                        qITest.AddTest(qITestResult);
                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.INVALID_TEST);
                    qITestResult.UpdateTestDesc("BSUT could not enter into Negotiation Phase,Verify the setup and rerun", -1);
                    qITest.AddTest(qITestResult);
                }
                    
            }

            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Adding messages for post validation
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
            // The capture wait treats a single SRQ packet as its completion condition.
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.Status);
            statusMessageElement1.strReceivedExpData = "Tester sent SRQ/GP data packet.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to send SRQ/GP data packet, please adjust the coil!";
            statusMessages.Add(statusMessageElement1);
            return new StatusMessage(statusMessages, 1);
        }
        #endregion
    }
}
